// Stand-in for the ActiveReports 6 report engine (DataDynamics.ActiveReports): the report's
// script. The layout's script and the code given to AddCode are compiled (CodeDom C#) into one
// class whose fields are "rpt" and the named items; its methods named after events
// ("ActiveReport_ReportStart", "Detail_Format", ...) run when those events fire. Expressions
// ("=" data fields and field formulas) are compiled into another class whose properties are the
// report's fields.
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace DataDynamics.ActiveReports
{
    public partial class ActiveReport
    {
        private readonly Dictionary<string, object> m_named_items = new Dictionary<string, object>();
        private readonly List<string> m_references = new List<string>();
        private readonly StringBuilder m_added_code = new StringBuilder();
        private object m_script;
        private object m_expressions;
        private string m_expression_fields;
        private static readonly Dictionary<string, object> s_compiled = new Dictionary<string, object>();

        public void AddNamedItem(string name, object item) { m_named_items[name] = item; }

        public void AddAssembly(Assembly assembly) { AddReference(assembly.Location); }

        public void AddScriptReference(string assemblyFile) { AddReference(ResolveReference(assemblyFile)); }

        public void AddCode(string code) { m_added_code.AppendLine(code); }

        private void AddReference(string path)
        {
            if (!m_references.Contains(path)) m_references.Add(path);
        }

        /// <summary>A framework assembly named without a path, found whatever the case of its name.</summary>
        private static string ResolveReference(string name)
        {
            if (Path.IsPathRooted(name)) return name;
            string dir = System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory();
            foreach (string d in new[] { dir, Path.Combine(dir, "Facades") })
                if (Directory.Exists(d))
                    foreach (string f in Directory.GetFiles(d, "*.dll"))
                        if (string.Equals(Path.GetFileName(f), name, StringComparison.OrdinalIgnoreCase)) return f;
            return name;
        }

        private static string TypeName(object o)
        {
            Type t = o == null ? typeof(object) : o.GetType();
            return t.IsPublic && !t.IsGenericType ? t.FullName : "object";
        }

        /// <summary>Compiles the script class when the layout has a script; its fields are set.</summary>
        private void PrepareScript()
        {
            m_script = null;
            m_expressions = null;
            if (string.IsNullOrWhiteSpace(Script)) return;
            StringBuilder usings = new StringBuilder("using System;\nusing DataDynamics.ActiveReports;\n");
            StringBuilder body = new StringBuilder();
            body.AppendLine("public DataDynamics.ActiveReports.ActiveReport rpt;");
            foreach (var item in m_named_items)
                body.AppendLine("public " + TypeName(item.Value) + " " + item.Key + ";");
            // using lines of the added code go to the top of the compilation unit.
            foreach (string line in (m_added_code + "\n" + Script).Split('\n'))
                if (Regex.IsMatch(line, @"^\s*using\s+[\w.]+\s*;\s*$")) usings.AppendLine(line.Trim());
                else body.AppendLine(line);
            List<string> refs = new List<string>(m_references);
            foreach (object item in m_named_items.Values)
                if (item != null) refs.Add(item.GetType().Assembly.Location);
            // This stub compiles the script only as C#; ActiveReports also runs VB.NET scripts,
            // chosen through the report's ScriptLanguage.
            m_script = Instantiate(usings + "public class ReportScript {\n" + body + "\n}", "ReportScript", refs);
            if (m_script == null) return;
            Type t = m_script.GetType();
            t.GetField("rpt").SetValue(m_script, this);
            foreach (var item in m_named_items)
                t.GetField(item.Key).SetValue(m_script, item.Value);
        }

        private object Instantiate(string source, string typeName, List<string> references)
        {
            var refs = new List<string> { "System.dll", "System.Data.dll", "System.Xml.dll", "System.Drawing.dll", "System.Core.dll", "Microsoft.CSharp.dll", typeof(ActiveReport).Assembly.Location };
            refs.AddRange(references);
            refs = refs.Distinct().ToList();
            string key = string.Join("|", refs) + "\n" + source;
            object compiled;
            lock (s_compiled)
            {
                if (!s_compiled.TryGetValue(key, out compiled))
                {
                    var parameters = new CompilerParameters(refs.ToArray()) { GenerateInMemory = true };
                    CompilerResults results;
                    using (var provider = new Microsoft.CSharp.CSharpCodeProvider())
                        results = provider.CompileAssemblyFromSource(parameters, source);
                    var errors = results.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).ToList();
                    compiled = errors.Count > 0 ? (object)string.Join("\n", errors.Select(e => e.ErrorText)) : results.CompiledAssembly.GetType(typeName);
                    s_compiled[key] = compiled;
                }
            }
            if (compiled is string)
            {
                ExpressionErrorMessage = (string)compiled;
                return null;
            }
            return Activator.CreateInstance((Type)compiled);
        }

        /// <summary>Runs the script's method of that name, if the script has one.</summary>
        internal void CallScript(string method, params object[] args)
        {
            if (m_script == null) return;
            MethodInfo m = m_script.GetType().GetMethod(method);
            if (m == null) return;
            object[] a = new object[m.GetParameters().Length];
            Array.Copy(args, a, Math.Min(args.Length, a.Length));
            m.Invoke(m_script, a);
        }

        /// <summary>
        /// Every expression of the layout is compiled once the record's fields are known (again
        /// when the fields change or an expression is new); each field whose name is an
        /// identifier reads as a dynamic value.
        /// </summary>
        private object EvaluateExpression(string expression)
        {
            string fieldNames = string.Join(",", Fields.Cast<Field>().Select(f => f.Name));
            if (m_expressions == null || m_expression_fields != fieldNames || !m_expression_list.Contains(expression))
            {
                List<string> expressions = new List<string>();
                foreach (Section s in Sections)
                {
                    if (s is GroupHeader && ((GroupHeader)s).DataField != null && ((GroupHeader)s).DataField.StartsWith("="))
                        expressions.Add(((GroupHeader)s).DataField.Substring(1));
                    foreach (ARControl c in s.Controls)
                        if (c.DataField != null && c.DataField.StartsWith("=")) expressions.Add(c.DataField.Substring(1));
                }
                foreach (Field f in Fields)
                    if (!string.IsNullOrEmpty(f.Formula)) expressions.Add(f.Formula);
                if (!expressions.Contains(expression)) expressions.Add(expression);
                m_expression_fields = fieldNames;
                m_expression_list = expressions;
                StringBuilder src = new StringBuilder("using System;\npublic class ReportExpressions {\n");
                src.AppendLine("public DataDynamics.ActiveReports.ActiveReport rpt;");
                foreach (Field f in Fields)
                    if (Regex.IsMatch(f.Name ?? "", @"^[A-Za-z_]\w*$"))
                        src.AppendLine("public dynamic " + f.Name + " { get { return rpt.Fields[\"" + f.Name + "\"].Value; } }");
                for (int i = 0; i < expressions.Count; i++)
                    src.AppendLine("public object E" + i + "() { return " + expressions[i] + "; }");
                src.AppendLine("}");
                m_expressions = Instantiate(src.ToString(), "ReportExpressions", new List<string>());
                if (m_expressions == null) return null;
                m_expressions.GetType().GetField("rpt").SetValue(m_expressions, this);
            }
            try
            {
                return m_expressions.GetType().GetMethod("E" + m_expression_list.IndexOf(expression)).Invoke(m_expressions, null);
            }
            catch (TargetInvocationException)
            {
                return null;
            }
        }
        private List<string> m_expression_list;
    }
}
