/*
 * Holds seven string properties, including ID, UUID and TaxNumber; none has a default, so each
 * reads null until set.
 */
using System;

namespace VELTEVIK.Common.Models.Erp.ZirveModels
{
    public class InvoiceStock
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string UUID { get; set; }
        public string Code { get; set; }
        public string Type { get; set; }
        public string IncomingName { get; set; }
        public string TaxNumber { get; set; }
    }
}
