/*
 * Pairs a Code string with its Description text and holds nothing else.
 */
namespace VELTEVIK.Common.Models.Erp.ZirveModels
{
    public class AccountCodes
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }
}
