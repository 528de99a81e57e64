/*
 * Stores and fetches report spreadsheets and XML documents in a single S3 bucket, keyed as
 * "folder/file". The folder is the tax number for reports and the tax number plus "-XML" for XML.
 * Send methods first call FolderControl, which asks DoesFolderExist and writes an empty "folder/"
 * marker object when it is absent, then call UploadFile. Get methods go straight to DownloadFile.
 * Private helpers wrap their failures in exceptions tagged with the method name, and public
 * methods turn any exception into a GeneralResponse with IsOk false and IsError true. The client
 * is built once in the constructor against the EU South 1 region with access-key credentials.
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
    public class AwsS3Operations
    {
        /// <summary>
        /// Created once in the constructor and shared by every call; the class never disposes it.
        /// </summary>
        private readonly IAmazonS3 _awsS3Client;
        /// <summary>
        /// Every request uses this bucket; only BucketControl takes a bucket name as a parameter.
        /// </summary>
        private string BucketName = "cyrevan";
        /// <summary>
        /// The region is set in code, so settings supply only the access key and secret key.
        /// </summary>
        public AwsS3Operations(S3Settings settings)
        {
            var amazonS3Setting = new AmazonS3Config()
            {
                RegionEndpoint = RegionEndpoint.EUSouth1,
            };
            var credentials = new Amazon.Runtime.BasicAWSCredentials(settings.AccessKey, settings.SecretKey);
            _awsS3Client = new AmazonS3Client(credentials: credentials, clientConfig: amazonS3Setting);
        }


        /// <summary>
        /// Writes the spreadsheet to "taxNumber/reportFileName", for example "123/r.xlsx". Result
        /// and IsOk are true only when S3 answers the upload with HTTP 200. A non-200 answer
        /// returns IsError with a short message. An exception from the folder check or the upload
        /// returns the message plus the stack trace.
        /// </summary>
        public async Task<GeneralResponse<bool>> SendReportToS3(string taxNumber,
                                                                string reportFileName,
                                                                MemoryStream reportStream)
        {
            try
            {
                // MIME type of an .xlsx workbook, stored with the object so downloads keep the
                // type.
                var contentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

                // Runs before the upload; if the marker cannot be created, the thrown exception
                // skips the upload and lands in the catch below.
                await FolderControl(taxNumber);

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
                return new GeneralResponse<bool>()
                {
                    IsOk = false,
                    IsError = true,
                    ErrorMessage = "Rapor sisteme kayıt edilirken hata oluştu! Hata İçeriği:" + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace
                };
            }
        }

        /// <summary>
        /// Reads the same key layout that SendReportToS3 writes. The returned stream's position is
        /// left at its end by the copy, so a reader must rewind it first.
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
                // Only the outer message is kept; for DownloadFile failures that is the wrapper
                // text, and the S3 cause sits in the InnerException.
                return new GeneralResponse<MemoryStream>()
                {
                    IsOk = false,
                    IsError = true,
                    ErrorMessage = ex.Message
                };
            }
        }

        /// <summary>
        /// Same flow as SendReportToS3, but under the "taxNumber-XML" folder with the UUID as the
        /// object name and no extension, for example "123-XML/abc".
        /// </summary>
        public async Task<GeneralResponse<bool>> SendXmlToS3(string taxNumber,
                                                             string UUID,
                                                             MemoryStream xmlStream)
        {
            try
            {
                var contentType = "application/xml";
                var folderName = taxNumber + "-XML";
                await FolderControl(folderName);

                var uploadResult = await UploadFile(folderName, UUID, xmlStream, contentType);

                return new GeneralResponse<bool>()
                {
                    IsError = !uploadResult,
                    Result = uploadResult,
                    ErrorMessage = uploadResult ? string.Empty : "Xml sisteme kayıt edilemedi.",
                    IsOk = uploadResult
                };
            }
            catch (Exception ex)
            {
                return new GeneralResponse<bool>()
                {
                    IsOk = false,
                    IsError = true,
                    ErrorMessage = "Xml sisteme kayıt edilirken hata oluştu! Hata İçeriği:" + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace
                };
            }
        }

        /// <summary>
        /// Mirror of SendXmlToS3's key layout; the same stream-position and error-message behaviour
        /// as GetReportFromS3 applies.
        /// </summary>
        public async Task<GeneralResponse<MemoryStream>> GetXmlFromS3(string taxNumber,
                                                                      string UUID)
        {
            try
            {
                var folderName = taxNumber + "-XML";
                return new GeneralResponse<MemoryStream>()
                {
                    Result = await DownloadFile(folderName, UUID),
                    IsOk = true,
                    IsError = false
                };
            }
            catch (Exception ex)
            {
                return new GeneralResponse<MemoryStream>()
                {
                    IsOk = false,
                    IsError = true,
                    ErrorMessage = ex.Message
                };
            }
        }


        /// <summary>
        /// S3 has no real folders, so the zero-byte object with key "folder/" acts as the marker
        /// that DoesFolderExist looks for. A non-200 answer and any other exception both surface as
        /// an exception wrapping the cause.
        /// </summary>
        private async Task FolderControl(string folderName)
        {
            try
            {
                if (!await DoesFolderExist(folderName))
                {
                    var putObjRequest = new PutObjectRequest()
                    {
                        BucketName = BucketName,
                        Key = folderName + "/"
                    };

                    var response = await _awsS3Client.PutObjectAsync(putObjRequest);

                    if (response == null || response.HttpStatusCode != HttpStatusCode.OK)
                    {
                        throw new Exception("Klasör oluşturulamadı.");
                    }
                }
            }
            catch (Exception ex)
            {

                throw new Exception("From Folder Control Method", ex);
            }
        }

        [Obsolete]
        private async Task BucketControl(string bucketName)
        {
            try
            {
                if (!await AmazonS3Util.DoesS3BucketExistV2Async(_awsS3Client, bucketName))
                {
                    var response = await _awsS3Client.PutBucketAsync(bucketName);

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
        /// Builds the key "folder/file", fetches the object, and copies the whole body into a new
        /// in-memory stream. The copy must finish before return, because the using declaration
        /// disposes the response and its body stream when the method exits.
        /// </summary>
        private async Task<MemoryStream> DownloadFile(string folderName,
                                                      string fileName)
        {
            try
            {
                var path = folderName + "/" + fileName;

                MemoryStream memoryStream = new MemoryStream();

                var request = new GetObjectRequest()
                {
                    BucketName = BucketName,
                    Key = path
                };

                // Disposed at method exit, after the copy below has drained the body.
                using var response = await _awsS3Client.GetObjectAsync(request);

                if (response == null || response.HttpStatusCode != HttpStatusCode.OK)
                {
                    throw new Exception("S3 ten dosya okunurken hata oluştu!");
                }

                // A synchronous copy; it leaves memoryStream positioned at its end.
                response.ResponseStream.CopyTo(memoryStream);

                return memoryStream;
            }
            catch (Exception ex)
            {

                throw new Exception("From Download File Method", ex);
            }
        }

        /// <summary>
        /// Returns false when S3 answers with anything but HTTP 200. Exceptions are rethrown
        /// wrapped, and the public callers turn them into error responses.
        /// </summary>
        private async Task<bool> UploadFile(string folderName,
                                            string fileName,
                                            MemoryStream memoryStream,
                                            string contentType)
        {
            try
            {
                var path = folderName + "/" + fileName;
                // Rewinds so the whole buffer is sent even when the caller has just written into
                // it and left the position at the end.
                memoryStream.Position = 0;

                var uploadRequest = new PutObjectRequest()
                {
                    BucketName = BucketName,
                    InputStream = memoryStream,
                    ContentType = contentType,
                    Key = path
                };

                var response = await _awsS3Client.PutObjectAsync(uploadRequest);

                if (response == null || response.HttpStatusCode != HttpStatusCode.OK)
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {

                throw new Exception("From Upload File Method", ex);
            }
        }

        /// <summary>
        /// Lists the bucket without a prefix and looks for an exact key match on the marker. An
        /// AmazonS3Exception with NotFound counts as absent. Other S3 errors are wrapped;
        /// exceptions of other types propagate unwrapped.
        /// </summary>
        private async Task<bool> DoesFolderExist(string folderName)
        {
            try
            {
                // Matches the marker key FolderControl writes, for example "123" becomes "123/".
                folderName = folderName + "/";
                ListObjectsRequest listObjectsRequest = new ListObjectsRequest
                {
                    BucketName = BucketName
                };
                var response = await _awsS3Client.ListObjectsAsync(listObjectsRequest);

                if (response.S3Objects.Any(c => c.Key == folderName))
                    return true;

                return false;
            }
            catch (AmazonS3Exception ex)
            {
                if (ex.StatusCode == HttpStatusCode.NotFound)
                {
                    return false;
                }
                throw new Exception("From Does Folder Exist Method", ex);
            }
        }
    }


}
