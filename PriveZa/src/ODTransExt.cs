using System.Threading;

namespace PriveZa
{
    [System.Runtime.InteropServices.ComVisible(false)]
    internal static class ODTransExt
    {
        /// <summary>Guards the making of metafile pages from the host's pictures.</summary>
        internal static readonly Mutex s_mutex = new Mutex();
    }
}
