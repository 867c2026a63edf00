// The start: the host program's part, which PriveZa (a plug-in) needs and which can't be had
// here. It creates frmDesigner, hands it the connection string and the host's automation
// object, and runs one job from its command line.
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using PriveZa;

namespace PriveZaHost
{
    /// <summary>
    /// Runs one report job from the command line through a frmDesigner. It first gives the designer
    /// the ConnectionString app setting (empty when absent) and the automation document, then acts
    /// on the command in args[0]. Load opens the report named by args[1] and sets its parameters
    /// before the preview, print, data and pages jobs run. Exit code 2 means no arguments, an
    /// unknown command or a missing addpage file, and 1 means the report or its data could not be
    /// had.
    /// </summary>
    public static class Program
    {
        const string Usage = "usage: PriveZaHost preview <report.rpx> [key=value ...] | print <report.rpx> [direct] [key=value ...]"
            + " | data <report.rpx> <out.rdf> [key=value ...] | pages <report.rpx> <outdir> [key=value ...]"
            + " | addpage <page.emf> [<page2.emf>] | designer";

        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length == 0) { Console.Error.WriteLine(Usage); return 2; }
            // The host loads the user-extension contract that report scripts are compiled against.
            Assembly.Load("UserExtContract");
            frmDesigner designer = new frmDesigner();
            designer.ConnectionString = ConfigurationManager.AppSettings["ConnectionString"] ?? "";
            designer.SetAutomationDoc();
            switch (args[0])
            {
                case "preview":
                    if (!Load(designer, args, 2)) return 1;
                    designer.Preview();
                    return 0;
                case "print":
                    // Only args[2] can be "direct", and it moves the first parameter to args[3]:
                    // "print r.rpx direct a=1" and "print r.rpx a=1" both set a.
                    bool direct = args.Length > 2 && args[2] == "direct";
                    if (!Load(designer, args, direct ? 3 : 2)) return 1;
                    designer.Print(direct);
                    return 0;
                case "data":
                    if (args.Length < 3 || !Load(designer, args, 3)) return 1;
                    // A null result means there is nothing to write, so the job exits with 1 and
                    // creates no file.
                    byte[] data = (byte[])designer.GetDocumentData(true);
                    if (data == null) return 1;
                    File.WriteAllBytes(args[2], data);
                    Console.WriteLine(data.Length + " bytes written to " + args[2]);
                    return 0;
                case "pages":
                    if (args.Length < 3 || !Load(designer, args, 3)) return 1;
                    // The handle from PrepareReport is used for the page count and every page,
                    // then given back through FreeReport.
                    int report = designer.PrepareReport();
                    int count = designer.GetPagesCount(report);
                    Directory.CreateDirectory(args[2]);
                    for (int i = 0; i < count; i++)
                        File.WriteAllBytes(Path.Combine(args[2], "page" + (i + 1) + ".emf"), (byte[])designer.GetPageAsEMF(report, i) ?? new byte[0]);
                    designer.FreeReport(report);
                    Console.WriteLine(count + " pages");
                    return 0;
                case "addpage":
                    if (args.Length < 2) { Console.Error.WriteLine(Usage); return 2; }
                    designer.GetPrinter();
                    designer.AddPage(File.ReadAllBytes(args[1]), args.Length > 2 ? File.ReadAllBytes(args[2]) : null);
                    designer.Preview();
                    return 0;
                case "designer":
                    designer.Show(true);
                    return 0;
            }
            Console.Error.WriteLine(Usage);
            return 2;
        }

        /// <summary>Loads the report, then sets the key=value parameters from args[first] on.</summary>
        static bool Load(frmDesigner designer, string[] args, int first)
        {
            // The report path is made absolute against the current directory.
            if (args.Length < 2 || !designer.LoadReport(Path.GetFullPath(args[1])))
            {
                Console.Error.WriteLine("cannot load report " + (args.Length > 1 ? args[1] : ""));
                return false;
            }
            for (int i = first; i < args.Length; i++)
            {
                int eq = args[i].IndexOf('=');
                // eq > 0 skips arguments with no '=' or an empty name. Only the first '=' splits,
                // so "a=b=c" sets a to "b=c", and "a=" sets a to "".
                if (eq > 0) designer.SetParameter(args[i].Substring(0, eq), args[i].Substring(eq + 1));
            }
            return true;
        }
    }
}
