/*
 * Two-member explicitly numbered enum; Moka at zero is the default value.
 */
namespace VELTEVIK.Common.Enums
{
    public enum PaymentServiceTypes
    {
        Moka = 0,
        ParamPos = 1
    }
}
