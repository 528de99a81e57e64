/*
 * Declares two unrelated classes with the same members: an integer Kod and a Dovizcinsi string.
 */
namespace VELTEVIK.Common.Models.Erp.ZirveModels
{
    public class CurrencyTypes
    {
        public int Kod { get; set; }
        public string Dovizcinsi { get; set; }
    }
    public class dovizcin
    {
        public int Kod { get; set; }
        public string Dovizcinsi { get; set; }
    }
}
