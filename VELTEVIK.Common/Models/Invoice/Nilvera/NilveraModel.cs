/*
 * EinvoiceRequestModel and ArchiveRequestModel each wrap one NilveraInvoice, and
 * SendInvoiceResponse returns a UUID and an invoice number. NilveraInvoice nests an Invoiceinfo,
 * two PartyInfo blocks, a list of Invoiceline and a list of notes. Invoiceinfo in turn nests an
 * Orderreference, a Taxexemptionreasoninfo and an Internetinfo.
 */
using System;
using System.Collections.Generic;

namespace VELTEVIK.Common.Models.Invoice.Nilvera
{
    public class EinvoiceRequestModel
    {
        public NilveraInvoice EInvoice { get; set; }

        /// <summary>
        /// Declared nullable, so a request can leave CustomerAlias unset while still carrying
        /// EInvoice.
        /// </summary>
        public string? CustomerAlias {  get; set; }
    }

    public class ArchiveRequestModel
    {
        public NilveraInvoice ArchiveInvoice { get; set; }
    }

    public class NilveraInvoice
    {
        public Invoiceinfo InvoiceInfo { get; set; }

        public PartyInfo CompanyInfo { get; set; }

        public PartyInfo CustomerInfo { get; set; }

        /// <summary>
        /// InvoiceLines and Notes have no initializer, so each is null until a list is assigned.
        /// </summary>
        public List<Invoiceline> InvoiceLines { get; set; }
        
        public List<string> Notes { get; set; }
    }
    public class Invoiceinfo
    {
        public string TemplateUUID { get; set; }

        /// <summary>
        /// InvoiceType is a plain int that defaults to 0. InvoiceProfile, SendType and
        /// SalesPlatform are int? and stay null when unset, which keeps an omitted value apart from
        /// 0.
        /// </summary>
        public int InvoiceType { get; set; }

        public int? InvoiceProfile { get; set; }

        public string InvoiceSerieOrNumber { get; set; }

        public DateTime IssueDate { get; set; }

        public string CurrencyCode { get; set; }

        public Orderreference OrderReference { get; set; }

        public Taxexemptionreasoninfo TaxExemptionReasonInfo { get; set; }

        public int? SendType { get; set; }

        public int? SalesPlatform { get; set; }

        public Internetinfo InternetInfo { get; set; }

        /// <summary>
        /// LineExtensionAmount, PayableAmount and KdvTotal are decimal, but the GeneralKDV totals
        /// and GeneralAllowanceTotal are int. Storing 18.75m in one of those ints needs an explicit
        /// cast, which truncates the value to 18.
        /// </summary>
        public decimal LineExtensionAmount { get; set; }

        public int GeneralKDV1Total { get; set; }

        public int GeneralKDV8Total { get; set; }

        public int GeneralKDV18Total { get; set; }

        public int GeneralKDV10Total { get; set; }

        public int GeneralKDV20Total { get; set; }

        public int GeneralAllowanceTotal { get; set; }

        public decimal PayableAmount { get; set; }

        public decimal KdvTotal { get; set; }
    }


    /// <summary>
    /// Orderreference and Despatchdocumentreference have the same members but are distinct types.
    /// </summary>
    public class Orderreference
    {
        public DateTime IssueDate { get; set; }

        public string Value { get; set; }
    }
    public class Taxexemptionreasoninfo
    {
        public string KDVExemptionReasonCode { get; set; }

        public string OTVExemptionReasonCode { get; set; }

        public string AccommodationTaxExemptionReasonCode { get; set; }
    }
    public class Paymenttermsinfo
    {
        /// <summary>
        /// Percent and Amount are int, here and in Expens, so only whole numbers fit.
        /// </summary>
        public int Percent { get; set; }

        public int Amount { get; set; }

        public string Note { get; set; }
    }
    public class Paymentmeansinfo
    {
        public string Code { get; set; }

        public string ChannelCode { get; set; }

        public DateTime DueDate { get; set; }

        public string PayeeFinancialAccountID { get; set; }

        public string Note { get; set; }
    }
    public class Internetinfo
    {
        public string WebSite { get; set; }

        public string PaymentMethod { get; set; }

        public string PaymentMethodName { get; set; }

        public string PaymentAgentName { get; set; }

        /// <summary>
        /// PaymentDate and TransportDate are non-nullable, so an Internetinfo built without them
        /// carries DateTime.MinValue.
        /// </summary>
        public DateTime PaymentDate { get; set; }

        public string TransporterName { get; set; }

        public string TransporterRegisterNumber { get; set; }

        public DateTime TransportDate { get; set; }
    }
    public class Despatchdocumentreference
    {
        public DateTime IssueDate { get; set; }

        public string Value { get; set; }
    }
    public class Attachment1
    {
        public string Base64Data { get; set; }
        public string MimeCode { get; set; }
        public string FileName { get; set; }
    }

    public class Returninvoiceinfo
    {
        public string InvoiceNumber { get; set; }

        public DateTime IssueDate { get; set; }
    }
    public class Expens
    {
        public string ExpenseType { get; set; }

        public int Percent { get; set; }

        public int Amount { get; set; }
    }

    /// <summary>
    /// These classes come in two identical pairs, Partyidentification with Partyidentification1 and
    /// Agentpartyidentification with Agentpartyidentification1. Each pair has the same members but
    /// separate types, so moving a value between them means copying SchemeID and Value.
    /// </summary>
    public class Partyidentification
    {
        public string SchemeID { get; set; }

        public string Value { get; set; }
    }
    public class Agentpartyidentification
    {
        public string SchemeID { get; set; }

        public string Value { get; set; }
    }
    public class Partyidentification1
    {
        public string SchemeID { get; set; }

        public string Value { get; set; }
    }
    public class Agentpartyidentification1
    {
        public string SchemeID { get; set; }

        public string Value { get; set; }
    }
    public class Additionalitemidentification
    {
        public string TagNumber { get; set; }

        public string OwnerName { get; set; }

        public string OwnerTaxNumber { get; set; }
    }

    public class Tax
    {
        public string TaxCode { get; set; }

        /// <summary>
        /// Total is an int, so a tax total such as 18.75 cannot be held exactly.
        /// </summary>
        public int Total { get; set; }

        public int Percent { get; set; }

        public string ReasonCode { get; set; }

        public string ReasonDesc { get; set; }
    }

    public class SendInvoiceResponse
    {
        public string UUID { get; set; }

        public string InvoiceNumber { get; set; }
    }
}
