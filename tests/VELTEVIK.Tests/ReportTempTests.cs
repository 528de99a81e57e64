/*
 * Exercises ReportTempUtil against one TDS server shared by the whole class, with each test on its
 * own database so staged rows never mix. ReportTempOn creates the table from the
 * Sql/ReportTemp.sql script copied beside the test binaries, unless a test needs the table
 * missing. It then returns a util bound to that database.
 */
using System.Data.SqlClient;
using System.Text;
using SqlServerStandIn;
using VELTEVIK.Common.Helpers;
using VELTEVIK.Common.Models;
using Xunit;

namespace VELTEVIK.Tests
{
    /// <summary>
    /// ReportTempUtil on the SQL Server stand-in, the table made from the library's schema script.
    /// </summary>
    public class ReportTempTests
    {
        /// <summary>
        /// The static initializer runs once, on first use of the class, so every test shares this
        /// server; nothing here stops it.
        /// </summary>
        private static readonly TdsServer Server = StartServer();

        private static TdsServer StartServer()
        {
            var server = new TdsServer(0, Directory.CreateTempSubdirectory("sql-").FullName);
            server.Start();
            return server;
        }

        /// <summary>
        /// ErpAgentTests uses this too. The 5 s connect timeout bounds how long the
        /// unreachable-server test waits.
        /// </summary>
        internal static string ConnectionString(int port, string database) =>
            $"Data Source=127.0.0.1,{port};Initial Catalog={database};User ID=sa;Password=any;Encrypt=False;Connect Timeout=5";

        private static async Task<ReportTempUtil> ReportTempOn(string database, bool withTable = true)
        {
            var connectionString = ConnectionString(Server.Port, database);
            if (withTable)
            {
                using var connection = new SqlConnection(connectionString);
                connection.Open();
                using var command = new SqlCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Sql", "ReportTemp.sql")), connection);
                await command.ExecuteNonQueryAsync();
            }
            return new ReportTempUtil(connectionString);
        }

        /// <summary>
        /// UUIDs are padded to four digits so that text order equals numeric order. The list is
        /// reversed, so rows are added highest first. Example: prefix a and count 3 give a-0002,
        /// a-0001, a-0000, with IDs a-2, a-1, a-0 in the XML.
        /// </summary>
        private static List<ReportRequestModel> Invoices(string prefix, int count) =>
            Enumerable.Range(0, count)
                .Select(i => new ReportRequestModel { UUID = $"{prefix}-{i:D4}", XmlContent = $"<Invoice><ID>{prefix}-{i}</ID></Invoice>" })
                .Reverse()
                .ToList();

        [Fact]
        public async Task Invoices_AreStagedCountedPagedAndCleared()
        {
            var temp = await ReportTempOn("staging");
            Assert.True(await temp.AddInvoicesToTemp(1, Invoices("a", 250)));
            Assert.True(await temp.AddInvoicesToTemp(2, Invoices("b", 3)));

            Assert.Equal(250, await temp.GetTotalInvoiceCount(1));
            var pages = new List<List<ReportTemp>>();
            // Pages 0, 1 and 2 of 250 rows must come back as 100, 100 and 50 rows. Together they
            // must be in ascending UUID order despite the reversed input.
            for (var page = 0; page < 3; page++)
                pages.Add((await temp.GetInvoicesFromTemp(1, page)).ToList());

            Assert.Equal(new[] { 100, 100, 50 }, pages.Select(p => p.Count));
            var all = pages.SelectMany(p => p).ToList();
            Assert.Equal(Enumerable.Range(0, 250).Select(i => $"a-{i:D4}"), all.Select(r => r.UUID));
            Assert.All(all, r => Assert.Equal(1, r.ReportID));
            // Rebuilds the expected XML from each UUID: a-0042 splits into a- and 0042, which
            // parses to 42, giving an ID of a-42.
            Assert.All(all, r => Assert.Equal($"<Invoice><ID>{r.UUID[..2]}{int.Parse(r.UUID[2..])}</ID></Invoice>", Encoding.UTF8.GetString(r.InvoiceContent)));

            // Clearing report 1 must leave report 2's three rows in place.
            await temp.ClearTemp(1);
            Assert.Equal(0, await temp.GetTotalInvoiceCount(1));
            Assert.Equal(3, await temp.GetTotalInvoiceCount(2));
        }

        [Fact]
        public async Task AnEmptyList_AnswersFalse()
        {
            var temp = await ReportTempOn("empty-list");
            Assert.False(await temp.AddInvoicesToTemp(1, new List<ReportRequestModel>()));
        }

        [Fact]
        public async Task AFailedInsert_RollsBackAndAnswersFalse()
        {
            // Without the table the insert fails, and the expected answer is false rather than an
            // exception.
            var temp = await ReportTempOn("no-table", withTable: false);
            Assert.False(await temp.AddInvoicesToTemp(1, Invoices("c", 2)));
        }

        [Fact]
        public async Task TheCountAgainstAServerThatDoesNotAnswer_IsZero()
        {
            // Starting and then stopping a server yields a port with nothing listening, so the
            // count cannot connect and must answer 0.
            var stopped = new TdsServer(0, Directory.CreateTempSubdirectory("sql-").FullName);
            stopped.Start();
            var port = stopped.Port;
            stopped.Stop();

            Assert.Equal(0, await new ReportTempUtil(ConnectionString(port, "staging")).GetTotalInvoiceCount(1));
        }
    }
}
