/*
 * Starts a TDS server with two seeded databases, then the hub app and the ERP agent host. Each
 * test posts a query model as JSON to the hub endpoint named after an agent method and reads back
 * the agent's reply. The Agent fixture is set up once for the class, so every test shares the same
 * tables, including rows an earlier UPDATE changed. Ask unwraps the two layers of each reply: the
 * hub's model carries the agent's response as JSON text, whose Result is base64 of UTF-8 JSON.
 */
using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.Net.Http.Json;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SqlServerStandIn;
using VELTEVIK.Common.Models.Erp;
using VELTEVIK.Common.Models.Hub;
using VELTEVIK.WsErp.Models;
using Xunit;

namespace VELTEVIK.Tests
{
    /// <summary>
    /// The agent as its Program starts it, joined to the hub stand-in, answering requests sent
    /// through the hub's HTTP endpoint against the SQL Server stand-in.
    /// </summary>
    public class ErpAgentTests : IClassFixture<ErpAgentTests.Agent>
    {
        public class Agent : IAsyncLifetime
        {
            /// <summary>
            /// Created with the field, so the server exists before InitializeAsync runs. It is
            /// given port 0, and the port actually in use is read back from Port. Its files go to a
            /// fresh temp directory.
            /// </summary>
            private readonly TdsServer _sqlServer = new TdsServer(0, Directory.CreateTempSubdirectory("erp-").FullName);
            private WebApplication _hub;
            private IHost _agent;
            public HttpClient Hub { get; private set; }

            public async Task InitializeAsync()
            {
                _sqlServer.Start();
                // The agent's own connection string points at the erp database; only the
                // database-change call is expected to read another one.
                var connectionString = ReportTempTests.ConnectionString(_sqlServer.Port, "erp");
                // Both rows share one tax number, so tests tell them apart by Total: 150.5 passes
                // the Min of 100.25 in the single-row test, and 20 does not.
                Run(connectionString, @"CREATE TABLE dbo.Invoice (InvoiceNumber nvarchar(20), TaxNumber nvarchar(11), Total decimal(18,2), Note nvarchar(max));
                                        INSERT INTO dbo.Invoice VALUES ('INV001', '1111111111', 150.5, NULL), ('INV002', '1111111111', 20, NULL);");
                // A second database has a same-named table holding a different row, so a reply of
                // OLD001 shows the agent read archive and not erp.
                Run(ReportTempTests.ConnectionString(_sqlServer.Port, "archive"), "CREATE TABLE dbo.Invoice (InvoiceNumber nvarchar(20)); INSERT INTO dbo.Invoice VALUES ('OLD001');");

                // Port 0 lets Kestrel choose a free port; after StartAsync, Urls holds the real
                // address that the client and the agent both use.
                _hub = HubStandIn.Program.Build(new[] { "--urls", "http://127.0.0.1:0" });
                await _hub.StartAsync();
                Hub = new HttpClient { BaseAddress = new Uri(_hub.Urls.First()) };
                // Settings come in as command-line style arguments. ErpCode must equal the one
                // Request puts in every model, and the hub address gets the /erphub path added.
                _agent = VELTEVIK.WsErp.Program.CreateHost(new[]
                {
                    $"--ConfigModel:ErpHubAddress={_hub.Urls.First()}/erphub",
                    "--ConfigModel:ErpCode=TEST-ERP",
                    $"--ErpSettings:ConnectionString={connectionString}",
                });
                await _agent.StartAsync();
                // Tries at most 100 times, 100 ms apart (about 10 s), while the hub answers
                // NotFound to a SELECT 1. Any other status ends the wait; if every try runs out,
                // setup goes on anyway.
                for (var i = 0; i < 100 && (await Hub.PostAsJsonAsync("/RunQueryForList", Request("SELECT 1"))).StatusCode == HttpStatusCode.NotFound; i++)
                    await Task.Delay(100);
            }

            private static void Run(string connectionString, string sql)
            {
                using var connection = new SqlConnection(connectionString);
                connection.Open();
                new SqlCommand(sql, connection).ExecuteNonQuery();
            }

            public async Task DisposeAsync()
            {
                // Stops in the reverse order of starting: agent, then hub, then database server.
                await _agent.StopAsync();
                await _hub.StopAsync();
                _sqlServer.Stop();
            }
        }

        private readonly HttpClient _hub;

        public ErpAgentTests(Agent agent) => _hub = agent.Hub;

        /// <summary>
        /// The SQL travels as UTF-8 bytes; parameters and DatabaseName stay null unless a test
        /// passes them.
        /// </summary>
        private static GeneralHubModelV2 Request(string sql, List<SqlParameterModel> parameters = null, string database = null) => new()
        {
            ErpCode = "TEST-ERP",
            RawSql = Encoding.UTF8.GetBytes(sql),
            parameters = parameters,
            DatabaseName = database,
        };

        /// <summary>
        /// Sends a request through the hub and answers the agent's reply, with Result decoded from base64.
        /// </summary>
        private async Task<(JToken result, GeneralResponse<string> reply)> Ask(string method, GeneralHubModelV2 request)
        {
            // The method name becomes the endpoint path. A non-success HTTP status throws here, so
            // only errors the agent reports reach the IsError checks.
            var response = await _hub.PostAsJsonAsync("/" + method, request);
            response.EnsureSuccessStatusCode();
            var answer = await response.Content.ReadFromJsonAsync<GeneralHubModelV2>();
            // Response is itself JSON text holding IsError, ErrorMessage and Result.
            var reply = JsonConvert.DeserializeObject<GeneralResponse<string>>(answer.Response);
            // A null Result, as in the error cases, gives a null token. Otherwise the base64 is
            // decoded to UTF-8 JSON and parsed: an array for list calls, an object for single and
            // execute calls.
            return (reply.Result == null ? null : JToken.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(reply.Result))), reply);
        }

        [Fact]
        public async Task ListQuery_ReturnsItsRows()
        {
            var (rows, reply) = await Ask("RunQueryForList", Request("SELECT InvoiceNumber, Total FROM dbo.Invoice ORDER BY InvoiceNumber"));

            Assert.False(reply.IsError);
            Assert.Equal(new[] { "INV001", "INV002" }, rows.Select(r => (string)r["InvoiceNumber"]));
            // 150.5 is exact as a double, so the decimal(18,2) value compares equal after the
            // cast.
            Assert.Equal(150.5, (double)rows[0]["Total"]);
        }

        [Fact]
        public async Task SingleRow_IsSelectedWithTypedParameters()
        {
            // Count, At and Missing are only echoed back as columns, while Tax and Min filter the
            // rows; of the two rows, only INV001 has a Total above 100.25.
            var (row, reply) = await Ask("RunQueryForSingle", Request(
                "SELECT InvoiceNumber, @Count AS Count, @At AS At, @Missing AS Missing FROM dbo.Invoice WHERE TaxNumber = @Tax AND Total > @Min",
                new List<SqlParameterModel>
                {
                    new() { Key = "Count", Value = 7, DataType = DbType.Int32 },
                    new() { Key = "At", Value = "2026-01-02T03:04:05", DataType = DbType.DateTime },
                    new() { Key = "Missing", Value = null, DataType = DbType.String },
                    new() { Key = "Tax", Value = "1111111111", DataType = DbType.String },
                    new() { Key = "Min", Value = 100.25m, DataType = DbType.Decimal },
                }));

            Assert.False(reply.IsError, reply.ErrorMessage);
            Assert.Equal("INV001", (string)row["InvoiceNumber"]);
            Assert.Equal(7, (int)row["Count"]);
            // The value is sent with a T between date and time and is expected back with a space.
            // Only the start is compared, so anything after the seconds is accepted.
            Assert.StartsWith("2026-01-02 03:04:05", (string)row["At"]);
            // A parameter with a null value comes back as JSON null, not as a missing property.
            Assert.Equal(JTokenType.Null, row["Missing"].Type);
        }

        [Fact]
        public async Task ControlDocumentCheck_MarksWhichInvoicesExist()
        {
            // The invoices to check go as one JSON string parameter under the key
            // InvoiceListForControlDocument. No parameter supplies the @InvoiceNumber and
            // @TaxNumber that the SQL names.
            var documents = JsonConvert.SerializeObject(new[]
            {
                new ControlDocumentRequestItem { InvoiceNumber = "INV002", TaxNumber = "1111111111" },
                new ControlDocumentRequestItem { InvoiceNumber = "INV999", TaxNumber = "1111111111" },
            });
            var (result, reply) = await Ask("RunQueryForSingle", Request(
                "SELECT InvoiceNumber FROM dbo.Invoice WHERE InvoiceNumber = @InvoiceNumber AND TaxNumber = @TaxNumber",
                new List<SqlParameterModel> { new() { Key = "InvoiceListForControlDocument", Value = documents, DataType = DbType.String } }));

            Assert.False(reply.IsError, reply.ErrorMessage);
            // One entry is expected per listed item, with IsImport true when the query found a
            // row: INV002 exists in erp, and INV999 does not.
            var checks = result.ToObject<List<ControlDocumentResponse>>();
            Assert.Equal(new[] { ("INV002", true), ("INV999", false) }, checks.Select(c => (c.InvoiceNumber, c.IsImport)));
        }

        [Fact]
        public async Task Execute_AnswersOneWhenARowChangedAndZeroWhenNone()
        {
            List<SqlParameterModel> Parameters(string number) => new()
            {
                new() { Key = "Note", Value = "checked", DataType = DbType.String },
                new() { Key = "Number", Value = number, DataType = DbType.String },
            };
            const string sql = "UPDATE dbo.Invoice SET Note = @Note WHERE InvoiceNumber = @Number";

            // The first call sets INV001's Note and must report 1 changed row. No invoice is
            // numbered INV404, so the second call reports 0.
            Assert.Equal(1, (int)(await Ask("RunQueryForExecute", Request(sql, Parameters("INV001")))).result["ExecuteResponse"]);
            Assert.Equal(0, (int)(await Ask("RunQueryForExecute", Request(sql, Parameters("INV404")))).result["ExecuteResponse"]);
        }

        [Fact]
        public async Task ListInAnotherDatabase_ReadsThatDatabasesTable()
        {
            // Only DatabaseName differs from a plain list call; the same SQL against erp would
            // give INV001 and INV002.
            var (rows, reply) = await Ask("RunQueryForListWithChangeDatabase", Request("SELECT InvoiceNumber FROM dbo.Invoice", database: "archive"));

            Assert.False(reply.IsError, reply.ErrorMessage);
            Assert.Equal(new[] { "OLD001" }, rows.Select(r => (string)r["InvoiceNumber"]));
        }

        /// <summary>
        /// Empty SQL must be answered with the first message, and SQL naming a missing table with
        /// the second. In both cases Result must be null.
        /// </summary>
        [Theory]
        [InlineData("RunQueryForList", "", "Lütfen veritabanı bilgilerini eksiksiz gönderin.")]
        [InlineData("RunQueryForSingle", "", "Lütfen veritabanı bilgilerini eksiksiz gönderin.")]
        [InlineData("RunQueryForList", "SELECT * FROM dbo.NoSuchTable", "Veritabanı erişim hatası")]
        [InlineData("RunQueryForExecute", "UPDATE dbo.NoSuchTable SET A = 1", "Veritabanı erişim hatası")]
        public async Task EmptyOrFailingSql_AnswersAnError(string method, string sql, string message)
        {
            var (result, reply) = await Ask(method, Request(sql));

            Assert.True(reply.IsError);
            Assert.Null(result);
            Assert.Equal(message, reply.ErrorMessage);
        }
    }
}
