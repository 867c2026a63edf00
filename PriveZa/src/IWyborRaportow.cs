/*
 * Declares a COM-identified contract with write-only ConnectionString and Lang setters, a
 * configuration display, and report selection that returns paths through a by-reference list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PriveZa
{
    [Guid("6DFD2795-6DA0-492b-83BC-96E477B44CFD")]
    public interface IWyborRaportow
    {
        string ConnectionString { set; }
        string Lang { set; }
        void ShowConfig();
        void ShowReports(bool singleSelection, ref List<string> paths);
    }
}
