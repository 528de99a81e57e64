namespace VELTEVIK.Common.Models.Settings
{
    /// <summary>
    /// Keys of the S3 account, and the host (with port) of an S3-compatible endpoint.
    /// </summary>
    public class S3Settings
    {
        public string AccessKey { get; set; }

        public string SecretKey { get; set; }

        public string BaseUrl { get; set; }
    }
}
