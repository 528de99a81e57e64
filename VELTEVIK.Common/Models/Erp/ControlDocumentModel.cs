/*
 * Defines the data for a document check. A request carries an ERP code, a company ID and a list of
 * invoice-number and tax-number pairs. Each response item repeats one pair and adds an IsImport
 * flag.
 */
using System.Collections.Generic;

namespace VELTEVIK.Common.Models.Erp
{
    public class ControlDocumentModel
    {
    }

    public class ControlDocumentRequest
    {
        public string ErpCode { get; set; }
        public long CompanyID { get; set; }
        public List<ControlDocumentRequestItem> DocumentList { get; set; }
    }

    public class ControlDocumentResponse : ControlDocumentRequestItem
    {
        /// <summary>
        /// Defaults to true, so a response built without setting it reports true.
        /// </summary>
        public bool IsImport { get; set; } = true;
    }

    public class ControlDocumentRequestItem
    {
        public string InvoiceNumber { get; set; }
        public string TaxNumber { get; set; }
    }
}
