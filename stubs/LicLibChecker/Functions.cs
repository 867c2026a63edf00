// Stand-in for the licence checker library LicLibChecker, which can't be had here.
// It always refuses: no key, setting or date passes it.
namespace LicLibChecker
{
    public class Functions
    {
        /// <summary>
        /// False means the licence is valid; this stand-in always answers true (refused).
        /// </summary>
        public bool Check(string regKey)
        {
            return true;
        }
    }
}
