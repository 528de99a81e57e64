/*
 * Plain settings object holding four strings: an ERP code, a hub address, a base API URL and a
 * Redis URL.
 */
namespace VELTEVIK.WsErp.Models
{
    public class ConfigModel
    {
        public string ErpCode { get; set; }

        public string ErpHubAddress { get; set; }

        public string BaseApiUrl { get; set; }

        public string RedisUrl { get; set; }
    }
}
