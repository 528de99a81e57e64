/*
 * Explicitly numbered enum of three members; STANDART at zero is the default.
 */
namespace VELTEVIK.Common.Enums
{
    public enum ReportTemplate
    {
        STANDART = 0,
        STOKLU = 1,
        YMM = 2,
    }
}
