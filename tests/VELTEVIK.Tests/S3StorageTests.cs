/*
 * Stores objects through the two S3 helpers and reads them back, using fixed test credentials.
 * Each test uses its own tax number, so objects from different tests never share a key. Every read
 * result's stream is checked to be positioned at its end before its text is taken.
 */
using System.Text;
using VELTEVIK.Common.Helpers;
using VELTEVIK.Common.Models.Settings;
using Xunit;

namespace VELTEVIK.Tests
{
    /// <summary>
    /// Runs against the moto servers that test.sh starts: AwsS3Operations through AWS_ENDPOINT_URL_S3,
    /// IDriveS3Operations through S3Settings.BaseUrl taken from IDRIVE_S3_ADDRESS.
    /// </summary>
    public class S3StorageTests
    {
        /// <summary>
        /// Only IDriveS3Operations uses BaseUrl here; when the variable is unset, BaseUrl is null.
        /// </summary>
        private static readonly S3Settings Settings = new S3Settings
        {
            AccessKey = "test",
            SecretKey = "test",
            BaseUrl = Environment.GetEnvironmentVariable("IDRIVE_S3_ADDRESS"),
        };

        private static MemoryStream StreamOf(string text)
        {
            // The stream is handed over with its position left at the end of the written text.
            var stream = new MemoryStream();
            stream.Write(Encoding.UTF8.GetBytes(text));
            return stream;
        }

        private static string TextOf(MemoryStream stream)
        {
            // Checks that the helper returns the stream positioned at its end. ToArray copies the
            // whole buffer whatever the position, so the rewind matters only to later readers.
            Assert.Equal(stream.Length, stream.Position);
            stream.Position = 0;
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        [Fact]
        public async Task Report_IsStoredAndReadBack()
        {
            var s3 = new AwsS3Operations(Settings);

            var sent = await s3.SendReportToS3("1111111111", "report.xlsx", StreamOf("report bytes"));
            var read = await s3.GetReportFromS3("1111111111", "report.xlsx");

            Assert.True(sent.IsOk, sent.ErrorMessage);
            Assert.True(read.IsOk, read.ErrorMessage);
            Assert.Equal("report bytes", TextOf(read.Result));
        }

        [Fact]
        public async Task InvoiceXml_IsStoredApartFromAReportOfTheSameName()
        {
            var s3 = new AwsS3Operations(Settings);

            // A report and an XML under the same tax number and name must stay separate objects,
            // each reading back its own content.
            Assert.True((await s3.SendReportToS3("2222222222", "same-name", StreamOf("report"))).IsOk);
            Assert.True((await s3.SendXmlToS3("2222222222", "same-name", StreamOf("<Invoice/>"))).IsOk);

            Assert.Equal("<Invoice/>", TextOf((await s3.GetXmlFromS3("2222222222", "same-name")).Result));
            Assert.Equal("report", TextOf((await s3.GetReportFromS3("2222222222", "same-name")).Result));
        }

        [Fact]
        public async Task ReadingANameNeverStored_AnswersNotOkWithAMessage()
        {
            // Nothing was ever stored under this name, so the read must report failure with a
            // message instead of throwing.
            var read = await new AwsS3Operations(Settings).GetXmlFromS3("3333333333", "missing");

            Assert.False(read.IsOk);
            Assert.True(read.IsError);
            Assert.False(string.IsNullOrEmpty(read.ErrorMessage));
        }

#pragma warning disable CS0612 // IDriveS3Operations.SendReportToS3 is marked obsolete, and is the job's call
        [Fact]
        public async Task ReportInTheTaxNumbersOwnBucket_IsStoredOverHttpsAndReadBack()
        {
            // Send and read use the same tax number and name, so the read must find the object the
            // send stored.
            var s3 = new IDriveS3Operations(Settings);

            var sent = await s3.SendReportToS3("4444444444", "report.xlsx", StreamOf("own bucket"));
            var read = await s3.GetReportFromS3("4444444444", "report.xlsx");

            Assert.True(sent.IsOk, sent.ErrorMessage);
            Assert.True(read.IsOk, read.ErrorMessage);
            Assert.Equal("own bucket", TextOf(read.Result));
        }
#pragma warning restore CS0612
    }
}
