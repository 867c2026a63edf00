/*
 * Declares a COM-identified printer contract whose device-context, setup, paper-size, margin and
 * device-data members all exchange plain int values instead of typed handles.
 */
using System;
using System.Runtime.InteropServices;

namespace PriveZa
{
    [Guid("6DFD2795-6DA0-492b-83BC-96E477B71ABC")]
    public interface IPrinterInterface
    {
        int GetDC();
        void ReleaseDC(int dc);
        void PrintSetup();
        int PaperWidth { get; }
        int PaperHeight { get; }
        int MarginTop { get; }
        int MarginBottom { get; }
        int MarginLeft { get; }
        int MarginRight { get; }
        int GetDevNames { get; }
        int GetDevMode { get; }
    }
}
