/*
 * Byte-backed enum, so values fit one byte; HAZIRLANDI is the zero default.
 */
namespace VELTEVIK.Common.Enums
{
    public enum ReportStatusType : byte
    {
        HAZIRLANDI = 0,
        HAZIRLANIYOR = 1,
    }
}
