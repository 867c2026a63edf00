/*
 * Runs reports backed by SQL. Connected fills a SQLite file with two tables, builds a
 * SqlServer.Server over that folder, and gives a designer a connection string to it on 127.0.0.1.
 * SqlReport writes a main layout with a placeholder query and a lines sub-report whose query
 * starts with a --rowfilter:Id line.
 */
using System;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;
using PriveZa;
using Xunit;
using static Tests.Reports;

namespace Tests
{
    /// <summary>SQL data sources, run through frmDesigner against the SQL Server stand-in on loopback.</summary>
    public class SqlTests
    {
        static frmDesigner Connected(string dir)
        {
            using (var db = new SqliteConnection("Data Source=" + Path.Combine(dir, "raporty.db")))
            {
                db.Open();
                var cmd = db.CreateCommand();
                // Dok rows 1, 2 and 4 belong to SrcDoc 7 and row 3 to SrcDoc 8. Linie has two
                // lines for Id 1, one each for Ids 2 and 3, and none for Id 4.
                cmd.CommandText = "create table Dok (Id INTEGER, Nazwa TEXT, SrcDoc INTEGER); create table Linie (Id INTEGER, Linia TEXT);"
                    + "insert into Dok values (1, 'Okno', 7), (2, 'Drzwi', 7), (3, 'Brama', 8), (4, 'Puste', 7);"
                    + "insert into Linie values (1, 'okno-1'), (2, 'drzwi-1'), (1, 'okno-2'), (3, 'brama-1');";
                cmd.ExecuteNonQuery();
            }
            var server = new SqlServer.Server(0, dir, "sa", "sa");
            frmDesigner designer = NewDesigner();
            // The Provider part is written as the host sends it. Port is read back from the server
            // that was built with 0.
            designer.ConnectionString = "Provider=SQLOLEDB.1;data source=127.0.0.1," + server.Port + ";initial catalog=raporty;user id=sa;password=sa";
            return designer;
        }

        static string SqlReport(string dir, string query)
        {
            Rpx(dir, "linie.rpx", "<Section Type=\"Detail\" Name=\"LineDetail\" Height=\"0.25\">" + Field("Linia", "Linia") + "</Section>",
                "<DataSource Type=\"SQL\"><![CDATA[--rowfilter:Id\nselect Id, Linia from Linie order by Linia]]></DataSource>");
            return Rpx(dir, "dok.rpx", "<Section Type=\"Detail\" Name=\"Detail\" Height=\"0.5\">" + Field("Nazwa", "Nazwa")
                + "<Control Type=\"AR.SubReport\" Name=\"Linie\" Left=\"0\" Top=\"0.25\" Width=\"3\" Height=\"0.25\" ReportName=\"linie.rpx\" /></Section>",
                "<DataSource Type=\"SQL\"><![CDATA[" + query + "]]></DataSource><Parameters><Parameter Key=\"SrcDoc\" Value=\"\" /></Parameters>");
        }

        [Fact]
        public void SqlReportWithParameterAndRowFilterSubReport()
        {
            string dir = NewDir();
            frmDesigner designer = Connected(dir);
            Assert.True(designer.LoadReport(SqlReport(dir, "select Id, Nazwa from Dok where SrcDoc = <%SrcDoc%> order by Id")));
            designer.SetParameter("SrcDoc", "7");
            var texts = Texts(Load(designer.GetDocumentData(true)));
            // SrcDoc 7 keeps Okno, Drzwi and Puste in Id order. Each gets its Linie rows with the
            // same Id, sorted by Linia, so Brama and brama-1 never appear and Puste has no lines.
            Assert.Equal(new[] { "Okno", "okno-1", "okno-2", "Drzwi", "drzwi-1", "Puste" }, texts.ToArray());
        }

        [Fact]
        public void BadQueryGivesAnEmptyDocument()
        {
            string dir = NewDir();
            frmDesigner designer = Connected(dir);
            // LoadReport still succeeds with a query on a missing table; the failure shows only in
            // the output, a document with no pages.
            Assert.True(designer.LoadReport(SqlReport(dir, "select Id, Nazwa from NoSuchTable")));
            Assert.Empty(Load(designer.GetDocumentData(true)).Pages.Cast<object>());
        }
    }
}
