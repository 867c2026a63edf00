/*
 * Runs the GLN program's Main in this process, by reflection, with a chosen registration key and
 * arguments, and returns its exit code and console output. RunGln sets WHOKNA_REGKEY and swaps
 * Console.Out. Its finally block restores the console, clears the key and hands back the output,
 * so even a Main that throws leaves no setting behind.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace Tests
{
    /// <summary>GLN's jobs, through its own Main.</summary>
    public class GlnTests
    {
        static int RunGln(string regKey, out string output, params string[] args)
        {
            // A null key removes the setting, which is the case MissingKeyIsAnErrorLevel1 relies
            // on.
            Environment.SetEnvironmentVariable("WHOKNA_REGKEY", regKey);
            TextWriter old = Console.Out;
            StringWriter sw = new StringWriter();
            Console.SetOut(sw);
            try
            {
                // Main is non-public, so it is looked up by name on GLN.Program in the loaded GLN
                // assembly.
                MethodInfo main = Assembly.Load("GLN").GetType("GLN.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
                return (int)main.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(old);
                Environment.SetEnvironmentVariable("WHOKNA_REGKEY", null);
                output = sw.ToString();
            }
        }

        [Fact]
        public void WrongArgumentCountExits2()
        {
            string output;
            // One argument and three arguments both give exit code 2.
            Assert.Equal(2, RunGln("KEY-1", out output, "server"));
            Assert.Equal(2, RunGln("KEY-1", out output, "a", "b", "c"));
        }

        [Fact]
        public void ServerAndCatalogWithKeyAreRefusedByTheLicenceCheck()
        {
            string output;
            // Server and catalog are shown in the connection string; with a key set, the run ends
            // with code 1 and the no-updates message.
            Assert.Equal(1, RunGln("KEY-123", out output, "srv", "baza"));
            Assert.Contains("data source=srv;persist security info=False;initial catalog=baza", output);
            Assert.Contains("KEY-123", output);
            Assert.Contains("...no updates allowed.", output);
        }

        [Fact]
        public void MissingKeyIsAnErrorLevel1()
        {
            string output;
            // With no key, the run exits with 2, reports error level 1 and prints no message about
            // updates.
            Assert.Equal(2, RunGln(null, out output, "srv", "baza"));
            Assert.Contains("[Error level 1]", output);
            Assert.DoesNotContain("updates allowed", output);
        }
    }
}
