// Example: calls the library as its callers do. Stores and reads back a report and an invoice XML
// (AwsS3Operations), a report in the tax number's own bucket (IDriveS3Operations), and stages a few
// invoices of a report (ReportTempUtil).
// Usage: dotnet run --project examples/VELTEVIK.Common.Example -- S3_ADDRESS CONNECTION_STRING
// S3_ADDRESS (host:port) is the S3-compatible endpoint, reached over https; the keys come from
// AWS_ACCESS_KEY_ID and AWS_SECRET_ACCESS_KEY, AWS's own endpoint from the SDK's AWS_ENDPOINT_URL_S3.
using System.Data.SqlClient;
using System.Text;
using VELTEVIK.Common.Helpers;
using VELTEVIK.Common.Models;
using VELTEVIK.Common.Models.Settings;

if (args.Length < 2)
{
    Console.Error.WriteLine("usage: VELTEVIK.Common.Example S3_ADDRESS CONNECTION_STRING");
    return 1;
}
var settings = new S3Settings
{
    AccessKey = Environment.GetEnvironmentVariable("AWS_ACCESS_KEY_ID"),
    SecretKey = Environment.GetEnvironmentVariable("AWS_SECRET_ACCESS_KEY"),
    BaseUrl = args[0],
};
var taxNumber = "1234567890";
MemoryStream Content(string text) => new MemoryStream(Encoding.UTF8.GetBytes(text));
void Print(string what, GeneralResponse<bool> sent, GeneralResponse<MemoryStream> read) =>
    Console.WriteLine(read.IsOk ? $"{what}: stored {sent.IsOk}, read back {read.Result.Length} bytes" : $"{what}: {sent.ErrorMessage} {read.ErrorMessage}");

var aws = new AwsS3Operations(settings);
Print("AWS report", await aws.SendReportToS3(taxNumber, "2026-12.xlsx", Content("monthly report")), await aws.GetReportFromS3(taxNumber, "2026-12.xlsx"));
var uuid = Guid.NewGuid().ToString();
Print("AWS invoice XML", await aws.SendXmlToS3(taxNumber, uuid, Content("<Invoice><ID>INV001</ID></Invoice>")), await aws.GetXmlFromS3(taxNumber, uuid));

var drive = new IDriveS3Operations(settings);
#pragma warning disable CS0612 // marked obsolete, still the call that stores a report there
Print("Own-bucket report", await drive.SendReportToS3(taxNumber, "2026-12.xlsx", Content("monthly report")), await drive.GetReportFromS3(taxNumber, "2026-12.xlsx"));
#pragma warning restore CS0612

using (var connection = new SqlConnection(args[1]))
{
    connection.Open();
    try
    {
        new SqlCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Sql", "ReportTemp.sql")), connection).ExecuteNonQuery();
    }
    catch (SqlException)
    {
        // the table is there from an earlier run
    }
}
var reportTemp = new ReportTempUtil(args[1]);
var invoices = Enumerable.Range(1, 3).Select(i => new ReportRequestModel { UUID = $"UUID-{i}", XmlContent = $"<Invoice><ID>INV00{i}</ID></Invoice>" }).ToList();
Console.WriteLine($"Staged: {await reportTemp.AddInvoicesToTemp(42, invoices)}, count: {await reportTemp.GetTotalInvoiceCount(42)}");
Console.WriteLine("First page: " + string.Join(", ", (await reportTemp.GetInvoicesFromTemp(42, 0)).Select(r => r.UUID)));
await reportTemp.ClearTemp(42);
Console.WriteLine($"Cleared, count: {await reportTemp.GetTotalInvoiceCount(42)}");
return 0;
