/*
 * Settings holder pairing tax number, connection string, ERP code and token strings with an
 * ErpType value from the common enums namespace.
 */
using VELTEVIK.Common.Enums;

namespace VELTEVIK.WsErp.Models
{
    public class ErpSettings
    {
        public string TaxNumber { get; set; }

        public string ConnectionString { get; set; }

        public string ErpCode { get; set; }

        public ErpType ErpType { get; set; }

        public string Token { get; set; }
    }
}
