/*
 * Two-member enum; Excel at zero is the default for an unset field.
 */
namespace VELTEVIK.Common.Enums
{
    public enum ReportType
    {
        Excel = 0,
        Erp = 1
    }
}
