/*
 * Declares three enums with explicit integer values and an internal interface exposing a Designer.
 */
using System.Runtime.InteropServices;
using DataDynamics.ActiveReports.Design;

namespace PriveZa {
	/// <summary>
	/// The values double as display-string indexes in RodzajNotatkiConverter and are offset by -3
	/// in SectionFormatHandler, so they must stay 0 to 3.
	/// </summary>
	[ComVisible( false )]
	public enum ERodzajNotatki {
		eStopka = 0,
		eNagłówek = 1,
		eDokument = 2,
		ePozycja = 3,
	}

	public enum ERodzajWym {
		eBrakWym = 0,
		eGłówneWym = 1,
		eSłupkiWym = 2,
		eGłówneSłupkiWym = 3,
		eWszystkie = 4,
		eGłówneŁącznikiSłWOscWym = 5,
	}

	public enum ESposobKolorowania {
		eMono = 0,
		eZBazy = 1,
		eWgTypu = 2,
		eWgOkien = 3,
	}

	internal interface IGetDesigner {
		Designer Designer {
			get;
		}
	}

}
