/*
 * Holds three string fields, Stk, Ref and Sta, with no logic.
 */
namespace VELTEVIK.Common.Models.Erp.ZirveModels
{
    public class ErpStock
    {
        public string Stk { get; set; }
        public string Ref { get; set; }
        public string Sta { get; set; }
    }
}
