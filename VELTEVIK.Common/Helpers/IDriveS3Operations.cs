/*
 * Reads and writes report workbooks in an S3-compatible store through one client that the
 * constructor builds from the settings' endpoint and keys. SendReportToS3 first calls
 * BucketControl to make sure the tax number's bucket exists and then hands the stream to
 * UploadFile. GetReportFromS3 reads through DownloadFile. The helpers report failure by throwing
 * an exception that wraps the cause, and the two report methods turn any such exception into a
 * GeneralResponse with IsOk false.
 */
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Util;
using VELTEVIK.Common.Models;
using VELTEVIK.Common.Models.Settings;
using System.Net;

namespace VELTEVIK.Common.Helpers
{
    /// <summary>
    /// Targets an S3-compatible endpoint given by settings.BaseUrl, always over https. Unlike
    /// AwsS3Operations, each tax number is its own bucket and the file name is the whole key.
    /// </summary>
    public class IDriveS3Operations
    {
        /// <summary>
        /// Every call shares this one client, whose endpoint and credentials cannot change after
        /// construction.
        /// </summary>
        private readonly IAmazonS3 _awsS3Client;
        public IDriveS3Operations(S3Settings settings)
        {


            var amazonS3Setting = new AmazonS3Config()
            {
                ServiceURL = $"https://{settings.BaseUrl}",
            };

            var credentials = new Amazon.Runtime.BasicAWSCredentials(settings.AccessKey, settings.SecretKey);

            _awsS3Client = new AmazonS3Client(credentials: credentials, clientConfig: amazonS3Setting);


        }


        /// <summary>
        /// Creates a bucket named after the tax number when it is missing, so the tax number must
        /// satisfy bucket naming rules.
        /// </summary>
        [Obsolete]
        public async Task<GeneralResponse<bool>> SendReportToS3(string taxNumber,
                                                                string reportFileName,
                                                                MemoryStream reportStream)
        {
            try
            {
                var contentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

                // If the bucket cannot be confirmed or created, this throws, so the upload is
                // skipped and the catch below builds the error response.
                await BucketControl(taxNumber);

                // A false result means the store answered with a status other than 200. Thrown
                // errors go to the catch instead.
                var uploadResult = await UploadFile(taxNumber, reportFileName, reportStream, contentType);

                return new GeneralResponse<bool>()
                {
                    IsError = !uploadResult,
                    Result = uploadResult,
                    ErrorMessage = uploadResult ? string.Empty : "Rapor sisteme kayıt edilemedi.",
                    IsOk = uploadResult
                };
            }
            catch (Exception ex)
            {
                // Here ex is the wrapper thrown by a helper, so ex.Message is its fixed text, such
                // as "From Upload File Method", and the S3 error sits only in its inner exception.
                return new GeneralResponse<bool>()
                {
                    IsOk = false,
                    IsError = true,
                    ErrorMessage = "Rapor sisteme kayıt edilirken hata oluştu! Hata İçeriği:" + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace
                };
            }
        }

        /// <summary>
        /// Reads from the bucket named by the tax number, using the report file name as the key.
        /// The returned stream is left at its end.
        /// </summary>
        public async Task<GeneralResponse<MemoryStream>> GetReportFromS3(string taxNumber,
                                                                        string reportFileName)
        {
            try
            {
                return new GeneralResponse<MemoryStream>()
                {
                    Result = await DownloadFile(taxNumber, reportFileName),
                    IsOk = true,
                    IsError = false
                };
            }
            catch (Exception ex)
            {
                // As in SendReportToS3, this message is the wrapper's fixed text, for example
                // "From Download File Method", not the underlying S3 error.
                return new GeneralResponse<MemoryStream>()
                {
                    IsOk = false,
                    IsError = true,
                    ErrorMessage = ex.Message
                };
            }
        }









        [Obsolete]
        private async Task BucketControl(string bucketName)
        {
            try
            {
                // A bucket that is found is used as is. A missing bucket is created under this
                // client's credentials.
                if (!await AmazonS3Util.DoesS3BucketExistV2Async(_awsS3Client, bucketName))
                {
                    var response = await _awsS3Client.PutBucketAsync(bucketName);

                    // A create request that does not answer 200 is treated as a failure. The catch
                    // below wraps this exception too.
                    if (response == null || response.HttpStatusCode != HttpStatusCode.OK)
                    {
                        throw new Exception("Bucket oluşturulamadı");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("From Bucket Control Method", ex);
            }
        }

        /// <summary>
        /// Public, unlike its counterpart in AwsS3Operations. Any failure is rethrown wrapped.
        /// </summary>
        public async Task<MemoryStream> DownloadFile(string bucketName,
                                                      string fileName)
        {
            try
            {
                MemoryStream memoryStream = new MemoryStream();

                var request = new GetObjectRequest()
                {
                    BucketName = bucketName,
                    Key = fileName
                };

                // The response is disposed when the method returns, which happens only after the
                // copy below has finished.
                using var response = await _awsS3Client.GetObjectAsync(request);

                if (response == null || response.HttpStatusCode != HttpStatusCode.OK)
                {
                    throw new Exception("S3 ten dosya okunurken hata oluştu!");
                }

                // Copies synchronously and leaves the stream's position at its length, so readers
                // must rewind it.
                response.ResponseStream.CopyTo(memoryStream);

                return memoryStream;
            }
            catch (Exception ex)
            {

                // Wraps both the non-200 exception above and errors from the store, such as a
                // missing key.
                throw new Exception("From Download File Method", ex);
            }
        }

        /// <summary>
        /// Stores the stream under the file name as key in the given bucket. This method does not
        /// create the bucket, so callers run BucketControl first.
        /// </summary>
        private async Task<bool> UploadFile(string bucketName,
                                            string fileName,
                                            MemoryStream memoryStream,
                                            string contentType)
        {
            try
            {
                // Upload reads from the current position, so the stream is rewound first.
                memoryStream.Position = 0;

                var uploadRequest = new PutObjectRequest()
                {
                    BucketName = bucketName,
                    InputStream = memoryStream,
                    ContentType = contentType,
                    Key = fileName
                };

                var response = await _awsS3Client.PutObjectAsync(uploadRequest);

                if (response == null || response.HttpStatusCode != HttpStatusCode.OK)
                {
                    // Returns false for a null or non-200 response, so the caller sets IsError
                    // without going through its catch.
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {

                throw new Exception("From Upload File Method", ex);
            }
        }
    }


}
