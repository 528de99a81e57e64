-- Staging table of ReportTempUtil: one row for each invoice of a report being built.
CREATE TABLE dbo.ReportTemp (
    ReportID bigint NOT NULL,
    UUID nvarchar(50) NOT NULL,
    InvoiceContent varbinary(max) NOT NULL
);
