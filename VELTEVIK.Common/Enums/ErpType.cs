/*
 * Explicitly numbered enum; None at zero is the default-initialized value.
 */
namespace VELTEVIK.Common.Enums
{
    public enum ErpType
    {
        None = 0,
        ZirveMusavir = 1,
        ZirveFinansman = 2
    }
}
