namespace VELTEVIK.Common.Models
{
    /// <summary>
    /// One staged invoice of a report, a row of dbo.ReportTemp.
    /// </summary>
    public class ReportTemp
    {
        public long ReportID { get; set; }

        public string UUID { get; set; }

        public byte[] InvoiceContent { get; set; }
    }

    public class ReportRequestModel
    {
        public string UUID { get; set; }

        public string XmlContent { get; set; }
    }
}
