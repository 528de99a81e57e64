/*
 * BaseHubModel holds the ERP code, client ID, access token and company ID. GeneralHubModel<T> adds
 * one typed payload. GeneralHubModelV2 adds RawSql bytes, a SqlParameterModel list, a database
 * name and a Response string.
 */
using VELTEVIK.Common.Models.Erp;
using System.Collections.Generic;

namespace VELTEVIK.Common.Models.Hub
{
    public class BaseHubModel
    {
        public string ErpCode { get; set; }
        public string ClientID { get; set; }
        public string Access_Token {  get; set; }
        public long CompanyID { get; set; }
    }
    public class GeneralHubModel<T> : BaseHubModel
    {
        public T GeneralDTO { get; set; }
    }
    public class GeneralHubModelV2 : BaseHubModel
    {
        public byte[] RawSql { get; set; }
        public string Response { get; set; }
        public List<SqlParameterModel> parameters { get; set; }
        public string DatabaseName { get; set; }
    }
}
