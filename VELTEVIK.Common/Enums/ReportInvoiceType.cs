using System.ComponentModel.DataAnnotations;

namespace VELTEVIK.Common.Enums
{


    /// <summary>
    /// The values are explicit and not in declaration order: SATIS is 7 and ALIS is 6.
    /// </summary>
    public enum ReportInvoiceType
    {
        /// <summary>
        /// Satış
        /// </summary>
        SATIS = 7,
        /// <summary>
        /// Alış
        /// </summary>
        ALIS = 6,
    }
}
