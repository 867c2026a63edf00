/*
 * Tests queue steps and answers, call Start, then make the blocking call from the same thread.
 * Exceptions from a tick or a step are kept in Failure, which tests check once the blocking call
 * returns. A failing step also empties both queues and closes every open form, so that the
 * blocking call can return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>
    /// Drives modal windows from the test's thread: a timer, firing inside their message loops,
    /// answers each open save or open dialog with the next path, else runs the next step.
    /// </summary>
    class Ui
    {
        readonly Queue<Action> m_steps = new Queue<Action>();
        readonly Queue<string> m_paths = new Queue<string>();
        readonly Timer m_timer = new Timer { Interval = 300 };
        public Exception Failure;

        public Ui Step(Action step) { m_steps.Enqueue(step); return this; }
        public Ui Path(string path) { m_paths.Enqueue(path); return this; }
        /// <summary>Answers the next dialog by pressing its button with that text.</summary>
        public Ui Press(string button) { m_paths.Enqueue("!" + button); return this; }

        public void Start()
        {
            m_timer.Tick += (s, e) =>
            {
                // Stopping first keeps the timer from ticking again while this handler is still at
                // work. The last line restarts it only while work is still queued.
                m_timer.Stop();
                try
                {
                    // A dialog is recognised by a type name containing DialogForm and by being
                    // visible.
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().FullName.Contains("DialogForm") && f.Visible);
                    if (dialog != null && m_paths.Count > 0)
                    {
                        string answer = m_paths.Dequeue();
                        // A path answer goes into the first editable combo box, and then Save or
                        // Open is pressed. A "!" answer presses the button whose text follows the
                        // "!".
                        if (!answer.StartsWith("!"))
                            All(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = answer;
                        Button ok = All(dialog).OfType<Button>().First(b => answer.StartsWith("!") ? b.Text == answer.Substring(1) : b.Text == "Save" || b.Text == "Open");
                        // The click is posted with BeginInvoke, so the handler returns and
                        // restarts the timer before the dialog closes or another modal window
                        // opens.
                        dialog.BeginInvoke((Action)ok.PerformClick);
                    }
                    else if (dialog == null && m_steps.Count > 0)
                    {
                        Action step = m_steps.Dequeue();
                        // Steps are posted the same way, so a step that opens a modal window does
                        // not keep the handler from restarting the timer that must answer that
                        // window.
                        Application.OpenForms[0].BeginInvoke((Action)(() => Run(step)));
                    }
                }
                catch (Exception ex) { Failure = ex; }
                if (m_steps.Count > 0 || m_paths.Count > 0) m_timer.Start();
            };
            m_timer.Start();
        }

        void Run(Action step)
        {
            try { step(); }
            catch (Exception ex)
            {
                Failure = Failure ?? ex;
                // Emptying the queues and closing every form makes any modal call the test is
                // waiting on return instead of hanging.
                m_steps.Clear();
                m_paths.Clear();
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Close();
            }
        }

        public static IEnumerable<Control> All(Control c)
        {
            // The walk is depth-first, with each control listed before its children.
            foreach (Control k in c.Controls)
            {
                yield return k;
                foreach (Control d in All(k)) yield return d;
            }
        }

        public static T Find<T>() where T : Control
        {
            // First throws when no open form holds a control of that type.
            return Application.OpenForms.Cast<Form>().SelectMany(All).OfType<T>().First();
        }

        /// <summary>Clicks the tool strip button with that tooltip, also where it stands in the strip's overflow.</summary>
        public static void Click(string toolTip)
        {
            ToolStripItem item = Application.OpenForms.Cast<Form>().SelectMany(All).OfType<ToolStrip>().SelectMany(t => t.Items.Cast<ToolStripItem>())
                .First(i => i.ToolTipText == toolTip || i.Text == toolTip);
            // OnClick is protected, so it is called by reflection. It raises Click whether or not
            // the item is shown.
            typeof(ToolStripItem).GetMethod("OnClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(item, new object[] { EventArgs.Empty });
        }
    }
}
