/*
 * Explicitly numbered enum; VKN at zero is the default value.
 */
namespace VELTEVIK.Common.Enums
{
    public enum ExpressAddCompanyType
    {
        VKN = 0,
        ILKHARF = 1,
        KALANTAKIP = 2,
    }
}
