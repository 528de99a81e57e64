/*
 * Holds a Kod string with its Aciklama and Vergikimlikno strings and has no logic.
 */
namespace VELTEVIK.Common.Models.Erp.ZirveModels
{
    public class HesapKod
    {
        public string Kod { get; set; }
        public string Aciklama { get; set; }
        public string Vergikimlikno { get; set; }
    }
}
