/*
 * Keeps report fields and per-section layout in step while an ActiveReports document renders. A
 * FetchEventHandler per report snapshots every field on FetchData and publishes the current record
 * to scripts as the "Recordset" FieldsCopy. A SectionEventHandler per section restores the
 * section's captured layout on Format, then fills subreports, WHOkno pictures and WHNotatka notes
 * from that record. Both static registries hold reports and sections weakly and prune collected
 * entries. Wrapper and FieldsCopy let scripts read fields case-insensitively and write them back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Data;

using Microsoft.Win32;

using DataDynamics.ActiveReports;
using DataDynamics.ActiveReports.Design;
using System.Linq;

using UserExtContract;

using WHOknaAutomation;

namespace PriveZa {
	// obsługuje zmianę wartości o wyraźnym zasięgu wystąpień (raportu)
	public class Wrapper
	{
		/// <summary>
		/// This is the value captured at construction; the setter never updates it, so reading
		/// Value after a write still returns the old value.
		/// </summary>
		private object obj = null;
		private ActiveReport m_report;
		private string m_fieldname;
		public Wrapper( ActiveReport rpt, string fieldname, object o )
		{
			m_report = rpt;
			m_fieldname = fieldname;
			obj = o;
		}

		public object Value
		{
			get {return obj;}
			set
			{
				// Writes go to the report field of the caller's spelling and to the handler's
				// additional_fields under the lower-cased name; without a report nothing is
				// stored.
				if( m_report != null )
				{
					m_report.Fields[m_fieldname].Value = value;

					FetchEventHandler fd = FetchEventHandler.GetHandler(m_report);
					if( fd != null ) fd.additional_fields.SetValue(m_fieldname.ToLower(),value);
				}
			}
		}
	}

	// słownik pól rekordu z danymi połączony z raportem
	public class FieldsCopy : Dictionary<string,object>
	{
		protected WeakReference m_cur_rpt;

		// raport odwołuje się do słownika, a słownik do raportu
		public FieldsCopy( ActiveReport rpt )
		{
			m_cur_rpt = new WeakReference( rpt, false );
		}


		// pola nazywane są ignorując wielkość liter
		new public bool ContainsKey( string key )
		{
			// Only the lookup is lower-cased; the inherited two-argument Add stores keys as given,
			// so callers must add lower-cased keys, as FetchDataHandler does.
			return base.ContainsKey( key.ToLower() );
		}

		/// <summary>
		/// Registers a new field with a null value in the handler's additional_fields and in
		/// report.Fields, but not in this dictionary; a name already in additional_fields makes
		/// Dictionary.Add throw.
		/// </summary>
		public void Add( string key )
		{
			if( m_cur_rpt.IsAlive )
			{
				ActiveReport rpt = (ActiveReport)m_cur_rpt.Target;

				FetchEventHandler hnd = FetchEventHandler.GetHandler( rpt );
				if( hnd != null ) hnd.additional_fields.Add( key.ToLower(), null );

				rpt.Fields.Add(key);
			}
		}

		/// <summary>
		/// Looks in this record first, then in the handler's additional_fields; a name found in
		/// neither, or a collected report, yields a Wrapper holding null.
		/// </summary>
		public new Wrapper this[string fieldname]
		{
			get
			{
				ActiveReport rpt = null;
				if(m_cur_rpt.IsAlive)
				{
					rpt = (ActiveReport)m_cur_rpt.Target;
				}
				object o = null;
				if( ! TryGetValue(fieldname.ToLower(),out o) )
				{
					FetchEventHandler hnd = FetchEventHandler.GetHandler(rpt);
					if( hnd != null ) hnd.additional_fields.TryGetValue( fieldname.ToLower(), out o );
				}	
				
				return new Wrapper(rpt, fieldname, o);
			}
		}

		public object Val( string fieldname )
		{
			return base[fieldname.ToLower()];
		}

		internal void SetValue( string fieldname, object val )
		{
			// ten obiekt zawiera własność indeksowaną (słownik) - ten fragment to tłumaczy
			base[fieldname] = val;
		}
	}

	// klasa implementuje metody do obsługi ustawienia pola w przebiegu fazy danych raportu (FetchData)
	public class FetchEventHandler
	{
		/// <summary>
		/// Weak because the static s_handler_list holds handlers strongly and must not keep reports
		/// alive; GetHandler drops entries whose report is gone.
		/// </summary>
		protected WeakReference m_cur_rpt;

		protected WeakReference m_first_section;

		protected bool m_following_section;

		/// <summary>
		/// This instance is published to scripts as Recordset, so Consume refills it in place
		/// instead of replacing it.
		/// </summary>
		internal FieldsCopy field_values;

		/// <summary>
		/// This is the snapshot from the latest FetchData that no GroupHeader or Detail section has
		/// taken yet; it becomes null once taken.
		/// </summary>
		internal FieldsCopy next_values;
		internal FieldsCopy additional_fields;

		public FetchEventHandler( ActiveReport rpt )
		{
			m_cur_rpt = new WeakReference( rpt, false );
			field_values = new FieldsCopy( rpt );
			additional_fields = new FieldsCopy( rpt );

			rpt.AddNamedItem("Recordset",field_values);
		}

		/// <summary>
		/// Copies AllFields into a fresh snapshot under lower-cased names; when two names differ
		/// only in case, the first listed wins.
		/// </summary>
		public void FetchDataHandler( object sender, ActiveReport.FetchEventArgs eArgs )
		{
			ActiveReport ar = (ActiveReport)sender;

			FieldCollection fields = ar.AllFields();

			// Trace: the first fetch finds field_values empty, so record 1 becomes current at once
			// and the Detail consumes it again, clearing next_values. The second fetch then waits
			// until the next GroupHeader or Detail, and footers formatted in between still see
			// record 1.
			bool b_consume = next_values != null || field_values.Count == 0;

			next_values = new FieldsCopy( ar );
			foreach( Field f in fields )
			{
				string key = f.Name.ToLower();
				if( ! next_values.ContainsKey( key ) )
				{
					next_values.Add(key, f.Value);
				}
			}

			if( b_consume )
			{
				Consume( next_values );
			}
		}

		internal void Reset()
		{
			field_values.Clear();
			next_values = null;
		}

		public void NextRecord( Section section )
		{
			if( next_values != null )
			{
				if (section is GroupHeader || section is Detail)
				{
					Consume(next_values);
					next_values = null;
				}
			}
		}

		// aktualizuje stan listy pól
		private void Consume(FieldsCopy next)
		{
			// Keys from next are already lower-cased and unique, so plain Add cannot collide after
			// Clear.
			field_values.Clear();
			foreach( KeyValuePair<string, object> kv in next )
			{
				field_values.Add(kv.Key, kv.Value);
			}
		}

		public static bool HasHandler( ActiveReport rpt )
		{
			return GetHandler(rpt) != null;
		}

		/// <summary>
		/// Precondition: the section must already be hooked by SectionEventHandler.Hook, because
		/// the handler found here is dereferenced; a collected report gives a null Report and so a
		/// null result.
		/// </summary>
		public static FetchEventHandler GetHandler(Section s)
		{
			SectionEventHandler hnd = SectionEventHandler.GetHandler(s);
			return GetHandler(hnd.Report);
			
		}

		public static FetchEventHandler GetHandler(ActiveReport rpt)
		{
			FetchEventHandler hb = null;

			// poszukiwanie w kolekcji
			for( int i = s_handler_list.Count - 1; i >= 0; i-- )
			{
				FetchEventHandler cur_hb = s_handler_list[i];

				if( ! cur_hb.m_cur_rpt.IsAlive )
				{
					s_handler_list.RemoveAt(i);

					continue;
				}

				ActiveReport rtarg = (ActiveReport)cur_hb.m_cur_rpt.Target;
				if( rtarg != rpt )
				{
					continue;
				}

				hb = cur_hb;

				break;
			}

			return hb;
		}

		internal static void Hook(ActiveReport rpt)
		{
			lock (s_handler_list)
			{
				if( ! HasHandler( rpt ) )
				{
					FetchEventHandler hb = new FetchEventHandler( rpt );
					rpt.FetchData += new ActiveReport.FetchEventHandler( hb.FetchDataHandler );

					s_handler_list.Add( hb );
				}
			}
		}

		protected static List<FetchEventHandler> s_handler_list = new List<FetchEventHandler>();
	}


	public class SectionEventHandler
	{
		private frmDesigner m_designer;
		private WeakReference m_cur_rpt;
		private WeakReference m_section;
		private float m_height;
		private bool m_visible;
		private bool m_can_grow;

		protected ArrayList m_locations = new ArrayList();
		protected ArrayList m_sizes = new ArrayList();
		protected ArrayList m_visibles = new ArrayList();

		public SectionEventHandler( frmDesigner designer, ActiveReport rpt, Section s )
		{
			m_designer = designer;

			m_cur_rpt = new WeakReference( rpt, false );
			m_section = new WeakReference( s, false );

			FetchEventHandler.Hook( rpt );

			for (Int32 i = 0; i < s.Controls.Count; i++)
			{
				m_locations.Add(s.Controls[i].Location);
				m_sizes.Add(s.Controls[i].Size);
				m_visibles.Add(s.Controls[i].Visible);
			}
			
			m_height = s.Height;
			m_visible = s.Visible;
			m_can_grow = s.CanGrow;

			s_handler_list.Add( this );
		}

		internal static void Hook(frmDesigner designer, ActiveReport rpt, Section section )
		{
			lock (s_handler_list)
			{
				if( ! HasHandler(section) )
				{
					SectionEventHandler seh = new SectionEventHandler( designer, rpt, section );
					section.Format += new EventHandler( seh.SectionFormatHandler );

					s_handler_list.Add( seh );
				}
			}
		}

		public static bool HasHandler( Section s )
		{
			return GetHandler( s ) != null;
		}

		public static SectionEventHandler GetHandler(Section s)
		{
			SectionEventHandler hb = null;

			for( int i = s_handler_list.Count - 1; i >= 0; i-- )
			{
				SectionEventHandler cur_hb = s_handler_list[i];

				if( ! cur_hb.m_section.IsAlive )
				{
					s_handler_list.RemoveAt(i);

					continue;
				}

				Section ssec = (Section)cur_hb.m_section.Target;
				if( ssec != s )
				{
					continue;
				}

				hb = cur_hb;

				break;
			}

			return hb;
		}

		internal ActiveReport Report
		{
			get
			{
				if( ! m_cur_rpt.IsAlive ) return null;
				return (ActiveReport)m_cur_rpt.Target;
			}
		}

		/// <summary>
		/// Reapplies the height, visibility, CanGrow and per-control layout captured at
		/// construction, so one record's changes do not carry over to the next. Controls are
		/// matched by index, so the section must hold at least as many controls in the same order;
		/// extra ones are hidden.
		/// </summary>
		public void RestoreSizes(Section s)
		{
			s.Height = m_height;
			s.Visible = m_visible;
			s.CanGrow = m_can_grow;

			for (Int32 i = 0; i < m_locations.Count; i++)
			{
				s.Controls[i].Location = (PointF)m_locations[i];
				s.Controls[i].Size = (SizeF)m_sizes[i];
				s.Controls[i].Visible = (Boolean)m_visibles[i];
			}

			if( m_locations.Count < s.Controls.Count )
			{
				for (Int32 i = m_locations.Count; i < s.Controls.Count; i++)
				{
					s.Controls[i].Visible = false;
				}
			}
		}

		public void SectionFormatHandler(Object obj, EventArgs args)
		{
			Section section = (Section)obj;
			// srcdoc is shared across the control loop: a value set by a WHOkno control stays in
			// force for later controls, and a WHNotatka reads its own DocumentField only while
			// srcdoc is -1, so control order matters.
			string guid = "";
			Int32 srcdoc = -1;

			if (section != null)
			{
				ActiveReport rpt = m_cur_rpt.IsAlive ? (ActiveReport)m_cur_rpt.Target : null;
				// This applies only inside a subreport without expression errors: if no
				// formula-less field carries a value, the section collapses. Example: field A with
				// a formula and field B without one but null leave b_unbound true, so it hides.
				if (rpt != null && rpt.ParentReport != null && rpt.ExpressionErrorMessage == null
					&& rpt.Fields != null && rpt.Fields.Count > 0)
				{
					bool b_unbound = true;
					foreach (Field f in rpt.Fields)
					{
						if (f.Formula == null || f.Formula == "")
						{
							if (f.Value != null)
							{
								b_unbound = false;
								break;
							}
						}
					}

					if (b_unbound)
					{
						section.Visible = false;
						section.CanGrow = false;
						section.Height = 0;
						return;
					}
				}

				FetchEventHandler fh = FetchEventHandler.GetHandler(section);
				if (fh == null) return; // obiekt nie jest skojarzony z raportem

				fh.NextRecord(section);
				FieldsCopy v_field_values = fh.field_values;
				if (v_field_values == null) return;

				// Resetting first means a control hidden for an earlier record becomes visible
				// again before this record is applied.
				RestoreSizes(section);

				ControlCollection csc = section.Controls;
				for (int i = 0; i < csc.Count; i++)
				{
					ARControl arc = csc[i];
					if (arc.GetType().Equals(typeof(SubReport)))
					{
						SubReport subreport = (SubReport)arc;
						if (subreport.Report != null && rpt != null)
						{
							if (!ReportHelper.HasHandler(subreport.Report))
							{
								m_designer.InitCustomControlsFromTag(subreport.Report);
								ReportHelper.Hook(m_designer, subreport.Report);

								foreach (Section sec in subreport.Report.Sections)
									Hook(m_designer, subreport.Report, sec);
							}

							if (subreport.Report.Sections.Count == 0)
							{
								subreport.Visible = false;
								continue;
							}

							// uzupelniamy parametry
							int p_cnt = subreport.Report.Parameters.Count;

							bool b_no_data=false;
							// For each parameter, the parent parameter with the same key (compared
							// case-insensitively) is copied, then a non-null, non-DBNull record
							// field of that name overrides it as a string. A null or DBNull record
							// value with no parent parameter hides the subreport.
							for( int j = 0; j < p_cnt; j++ )
							{
								DataDynamics.ActiveReports.Parameter p = subreport.Report.Parameters[j];

								if(p != null && rpt != null)
								{
									DataDynamics.ActiveReports.Parameter src = null;

									// obsługa profilu raportu
									foreach (DataDynamics.ActiveReports.Parameter rp in rpt.Parameters)
									{
										if (rp.Key.ToLower() == p.Key.ToLower())
										{
											src = rp;
											break;
										}
									}

									// ta konstrukcja odpowiada za skojarzenie parametrów podszeregu i miejscowych pól rekordu
									if (src != null)
										p.Value = src.Value;

									if( v_field_values.ContainsKey(p.Key) )
									{
										object o = v_field_values.Val(p.Key);
										if( o != null && ! o.GetType().Equals( typeof( DBNull ) ) )
										{
											p.Value = o.ToString();
										}
										else if(src == null)
										{
											b_no_data = true;
											break;
										}
									}
								}
							} // for

							if( b_no_data )
							{
								subreport.Visible = false;
								continue;
							}

							// An empty DataView or DataTable hides the subreport; other source
							// types are not counted and stay visible.
							object ds = ReportHelper.GetDataSource(subreport.Report,rpt,m_designer);
							if( ds != null )
							{
								subreport.Report.DataSource = ds;
								if( subreport.Report.ExpressionErrorMessage == null )
								{
									int dc = 0;
									if( ds is System.Data.DataView )
										dc = ((System.Data.DataView)ds).Count;
									else if( ds is System.Data.DataTable )
										dc = ((System.Data.DataTable)ds).Rows.Count;

									if( dc == 0 )
									{
										subreport.Visible = false;
										continue;
									}
								}
							}
						}
					}
					else if( m_designer.IsWHOkno(arc) )
					{
						try
						{
							// A fresh clone per record keeps per-record guid, srcdoc and selection
							// out of the designer's stored WHOkno.
							WHOkno org = m_designer.GetWHOkno(arc);
							WHOkno desc = new WHOkno((Picture)arc, m_designer);
							desc.Clone(org);

							if( rpt != null )
							{
                                if (desc.DataField != null && v_field_values.ContainsKey(desc.DataField))
								{
									object o = v_field_values.Val(desc.DataField);
                                    // The DataField value is cast directly to string and the
                                    // DocumentField value is unboxed to Int32; any other type
                                    // throws, and the catch skips Render for this control.
                                    if (o != null && !o.GetType().Equals(typeof(DBNull)))
										desc.m_guid = (string)o;
								}
								
								if (v_field_values.ContainsKey(desc.DocumentField))
								{
									object o = v_field_values.Val(desc.DocumentField);
									if( o != null && ! o.GetType().Equals( typeof( DBNull ) ) )
										srcdoc = (Int32)o;
								}

								// SelectedGuid first names a record field; its value, or an empty
								// string when absent or null, then replaces SelectedGuid itself.
								if( desc.SelectedGuid != string.Empty && v_field_values.ContainsKey(desc.SelectedGuid) )
								{
									object o = v_field_values.Val(desc.SelectedGuid);
									if( o != null && ! o.GetType().Equals( typeof( DBNull ) ) )
										guid = o.ToString();
								}
							}
							desc.m_srcdoc = srcdoc;
							desc.SelectedGuid = guid;
							desc.m_designer = m_designer;

							if (m_designer.DataObject != null && m_designer.DataObject is System.Xml.Linq.XDocument)
							{
								System.Xml.Linq.XDocument doc = m_designer.DataObject as System.Xml.Linq.XDocument;
								// The first Pozycja element whose srcdoc attribute matches is
								// used. A missing srcdoc or pozGuid attribute, or a malformed
								// GUID, throws into the catch. With no match, bizApp becomes empty
								// and the GUID becomes Guid.Empty.
								var xpozycje = from e in doc.Descendants("Pozycja")
											   where srcdoc == (System.Int32)e.Attribute("srcdoc")
											   select new { bizApp = (System.String)e.Attribute("bizApp"), pozGuid = new System.Guid ((System.String)e.Attribute("pozGuid")) };
								var pos = xpozycje.FirstOrDefault();
								if (pos != null)
								{
									desc.m_bizApp = pos.bizApp;
									desc.m_posGuid = pos.pozGuid;
								}
								else
								{
									desc.m_bizApp = "";
									desc.m_posGuid = Guid.Empty;
								}
							}

							desc.Render();
						}
						catch(System.Exception)
						{
						}
					}
					else if( arc.GetType().Equals(typeof(RichTextBox)) && ((RichTextBox)arc).Tag != null && m_designer.IsWHNotatka(arc) )
					{
						WHNotatka org = m_designer.GetWHNotatka(arc);
						WHNotatka desc = new WHNotatka((RichTextBox)arc, m_designer == null || m_designer.m_designer_form == null ? null : m_designer.m_designer_form.arDesigner);
						desc.Clone(org);

						int nrpoz = 0;
						try
						{
							if( rpt != null )
							{
								// Position notes turn a 1-based DataField value into a 0-based
								// index, so 3 becomes 2; conversion failures are swallowed and
								// leave the defaults.
								if( desc.RodzajNotatki == ERodzajNotatki.ePozycja && desc.DataField != null
									&& v_field_values.ContainsKey(desc.DataField) )
								{
									object o = v_field_values.Val(desc.DataField);
									if( o != null && ! o.GetType().Equals( typeof( DBNull ) ) )
										nrpoz = Convert.ToInt32(o) - 1;
								}
								if( srcdoc == -1 && desc.DocumentField != null
									&& v_field_values.ContainsKey(desc.DocumentField) )
								{
									object o = v_field_values.Val(desc.DocumentField);
									if( o != null && ! o.GetType().Equals( typeof( DBNull ) ) )
										srcdoc = (Int32)o;
								}
							}
						}
						catch( Exception )
						{ }

						if( srcdoc == -1 )
						{
							((RichTextBox)arc).Text = "";
							arc.Visible = false;
							continue;
						}

						if( m_designer.m_doc == null )
						{
							m_designer.m_doc = (IWHOknaPrintSupport)new WHOknaAutomation.CAutomationDocClass();
						}
						if( m_designer.m_doc == null ) return;

						string str_rtf = "";
						try
						{
							m_designer.m_doc.SetSrcDoc( srcdoc );
							// Packs the low byte of TypNotatkiPozycji into bits 16 to 23 above the
							// position index: 2 and nrpoz 4 give (2 << 16) | 4 = 131076. Other
							// kinds pass RodzajNotatki minus 3, so eStopka is -3, eNagłówek -2 and
							// eDokument -1.
							int n = ((desc.TypNotatkiPozycji & 0xff) << 16) | nrpoz;
							str_rtf = m_designer.m_doc.GetRTF(
								srcdoc,
								desc.RodzajNotatki == ERodzajNotatki.ePozycja ? n : (int)desc.RodzajNotatki - 3
								);
							// An empty RTF hides the note; on an exception the text becomes
							// whatever str_rtf held (empty if GetRTF threw) and the note is
							// hidden.
							if( str_rtf == "" ) arc.Visible = false;
							else
							{
								((RichTextBox)arc).RTF = str_rtf;
							}
						}
						catch( System.Exception )
						{
							((RichTextBox)arc).Text = str_rtf;
							arc.Visible = false;
						}
					}
				}
            }
		}

		protected static List<SectionEventHandler> s_handler_list = new List<SectionEventHandler>();
	}
}
