/*
 * Takes a server name and a database name, builds an OLE DB connection string with Windows
 * integrated security, reads a registration key through the automation object and passes it to a
 * licence checker. Exit code 0 or 1 comes from the checker, and 2 marks a wrong argument count or
 * an exception, each logged under event source "WHOKNA".
 */
using System;
using System.Diagnostics;


namespace GLN
{
    class Program
    {
        static int Main(string[] args)
        {
            int intReturnCode = 0;

            Console.WriteLine(args.Length.ToString());
            // Exactly two arguments are required: args[0] becomes the data source and args[1] the
            // initial catalog.
            if (args.Length != 2)
            {
                EventLog.WriteEntry("WHOKNA", "[Error level 0] Not enough parameters", EventLogEntryType.Error);
                return 2;
            }

            string strRegString;

            try
            {

                WHOknaAutomation.CAutomationDocClass objGLN = new WHOknaAutomation.CAutomationDocClass();
                string strConnectionString = @"Provider=sqloledb.1;integrated security=SSPI;data source=" + args[0] + ";";
                strConnectionString += "persist security info=False;initial catalog=" + args[1];
                Console.WriteLine(strConnectionString);
                objGLN.SetConnectionString(strConnectionString);
                // GetRegKey is called twice, once for console output and once to keep the key.
                Console.WriteLine(objGLN.GetRegKey().ToString());
                strRegString = objGLN.GetRegKey().ToString();
                EventLog.WriteEntry("WHOKNA", "Update key ok", EventLogEntryType.Information);
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry("WHOKNA", "[Error level 1]" + ex.Message, EventLogEntryType.Error);
                Console.WriteLine("[Error level 1]" + ex.Message);
                return 2;
            }

            // The first catch returns early, so strRegString is always assigned here.
            try
            {
                LicLibChecker.Functions objLic = new LicLibChecker.Functions();
                // A false result from Check maps to exit code 0 and a true result to 1.
                if (objLic.Check(strRegString) == false)
                {
                    Console.WriteLine("...licence number is valid.");
                    intReturnCode = 0;
                }
                else
                {
                    Console.WriteLine("...no updates allowed.");
                    intReturnCode = 1;
                }

            }
            catch (Exception ex)
            {
                EventLog.WriteEntry("WHOKNA", "[Error level 2]" + ex.Message, EventLogEntryType.Error);
                Console.WriteLine("[Error level 2]" + ex.Message);
                intReturnCode = 2;
            }

            return intReturnCode;
        }
    }
}
