/*
 * Declares a COM-facing interface with a fixed GUID. Through it a host loads, edits and saves
 * reports, sets parameters and adds EMF pages. It also uses it to preview, print and fetch
 * document data. Several members are write-only properties, so the host can push connection,
 * printer, copy and document settings in but cannot read them back through this interface.
 */
using System;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.InteropServices;

using DataDynamics.ActiveReports;
using DataDynamics.ActiveReports.Design;
using DataDynamics.ActiveReports.Viewer;
using DataDynamics.ActiveReports.Document;
using DataDynamics.ActiveReports.Export;
using DataDynamics.ActiveReports.Exceptions;

using Microsoft.Win32;

using UserExtContract;

using WHOknaAutomation;

namespace PriveZa {
	[GuidAttribute("6DFD2795-6DA0-492b-83BC-96E477B71CFD")]
	public interface IDesignerInterface
	{
		string ConnectionString
		{
			set;
		}

		bool CanEditLocked
		{
			set;
		}

		bool SupportsAppLock
		{
			get;
		}

		void UnloadReports();

		bool LoadReport( string pathname );

		bool SetParameter( string name, string val );

		bool SaveReport();

		void Show( bool do_show );

		bool AddPage( object emf, object emf2 );

		void Preview();

		void Print( bool direct );

		void Clean();

		IPrinterInterface GetPrinter();

		object GetDocumentData( bool newFormat );

		bool SetAutomationDoc();

		object GetPreview( frmViewerCtrl viewer );

		void PrintEx(bool direct, byte copies, string printer);

		IWHOknaPrintSupport PrintSupport
		{
			set;
		}

		/// <summary>
		/// The Int32 returned here has the type the next three members take as their report
		/// argument, so a caller keeps it to count pages, fetch them as EMF and release it with
		/// FreeReport.
		/// </summary>
		Int32 PrepareReport();

		Int32 GetPagesCount( Int32 report );

		object GetPageAsEMF( Int32 report, Int32 page );

		void FreeReport( Int32 report );

		void SetZoom( Double zoom );

		string DocumentName
		{
			set;
		}

		string Printer
		{
			set;
		}

		int Copies
		{
			set;
		}
    }
}
