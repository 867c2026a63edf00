/*
 * Declares a late-bound automation surface for document, drawing, report, PMF and
 * connection-string operations, where clients call each member by its DispId rather than by vtable
 * order.
 */
using System;
using System.Runtime.InteropServices;

namespace PriveZa
{
    /// <summary>
    /// Dispatch-only interface (InterfaceIsIDispatch): callers bind through the DispId values, so each
    /// must stay unchanged and unique.
    /// </summary>
    [Guid("2730C7F5-116A-4BAA-ABBD-C20B4FBF53F7"), TypeLibType(TypeLibTypeFlags.FDispatchable), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWHOknaPrintSupport
    {
        /// <summary>
        /// DispIds follow no member order and leave gaps (18-22, 24-26, 31), so a new member must
        /// take a number not already listed here instead of the next position.
        /// </summary>
        [DispId(15)]
        bool AddPageToPMF(object page);
        [DispId(7)]
        void Clean();
        [DispId(17)]
        void CommitSuicide();
        [DispId(14)]
        bool CreatePMF();
        [DispId(3)]
        string GetConnectionString();
        [DispId(8)]
        object GetDesigner();
        [DispId(12)]
        object GetDocument(bool newFormat);
        /// <summary>
        /// All arguments except guid are 32-bit ints, so native values such as hdc cross the
        /// dispatch boundary as plain int.
        /// </summary>
        [DispId(5)]
        object GetDrawing(int hdc, int srcdoc, string guid, int flags, int left, int top, int right, int bottom, int hHorFont, int kolory, int penStyle, int penWidth);
        [DispId(6)]
        string GetRTF(int srcdoc, int pos);
        /// <summary>
        /// GetSrcDoc and SetSrcDoc (DispIds 1 and 2) are exposed as separate methods rather than as
        /// one COM property.
        /// </summary>
        [DispId(1)]
        int GetSrcDoc();
        [DispId(13)]
        string GetVersion();
        [DispId(10)]
        bool LoadReport(string reportPath);
        [DispId(16)]
        bool SendPMF(int hWnd);
        [DispId(27)]
        bool SendFile(string filename);
        [DispId(4)]
        void SetConnectionString(string newVal);
        [DispId(9)]
        void SetDesignerConnectionString(string newVal);
        [DispId(11)]
        void SetParameter(string name, string newVal);
        [DispId(2)]
        void SetSrcDoc(int newVal);
        /// <summary>
        /// This member exposes a type from WelvoNo, so that assembly must be loadable by clients.
        /// </summary>
        [DispId(23)]
        WelvoNo.IOknaDocument GetCurrentOknaDoc();
        [DispId(28)]
        object GetDataAsXML();
        [DispId(29)]
        object GetMultipleDrawings(object drawTupleList);
        [DispId(30)]
        bool SupportsMultipleDrawings();
        [DispId(32)]
        void SetSelectedGuid(string guid);
    }
}
