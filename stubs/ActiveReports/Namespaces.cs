// Stand-in for the ActiveReports 6 report engine: PriveZa's using lines name this namespace.
namespace DataDynamics.ActiveReports.Exceptions
{
    /// <summary>A layout that can't be read.</summary>
    public class ReportException : System.Exception
    {
        public ReportException(string message) : base(message) { }
    }
}
