using System.Windows.Forms;

namespace PriveZa
{
    /// <summary>
    /// A form never shown: its CreateGraphics gives the screen's reference device for metafiles
    /// and DPI.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    internal class DummyForm : Form
    {
    }
}
