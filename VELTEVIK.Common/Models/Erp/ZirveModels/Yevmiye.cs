/*
 * Yevmiye is one flat record that shares most of its member names with FisKalem. Where FisKalem
 * uses strings, Yevmiye types the values as int, short, decimal, DateTime and Guid. It also adds
 * further members such as f_int, serino and sp_id.
 */
using System;

namespace VELTEVIK.Common.Models.Erp.ZirveModels
{
    public class Yevmiye
    {
        /// <summary>
        /// Refno and Refno2 are non-nullable ints that default to 0, while every other numeric
        /// member here is nullable.
        /// </summary>
        public int Refno { get; set; }
        public string Tip { get; set; }
        public string Gmkod { get; set; }
        public int Refno2 { get; set; }
        /// <summary>
        /// Sube is a short? here, but a string on Fis.
        /// </summary>
        public short? Sube { get; set; }
        public DateTime? Fistar { get; set; }
        public string Fistur { get; set; }
        public string Fisno { get; set; }
        public int? Yevno { get; set; }
        public short? Dovizadi { get; set; }
        public string Aciklama { get; set; }
        public decimal? Miktar { get; set; }
        public decimal? Doviz { get; set; }
        public decimal? Borclu { get; set; }
        public decimal? Alacakli { get; set; }
        public string Stk { get; set; }
        public short? Islemtipi { get; set; }
        public string Masrafmerkezi { get; set; }
        public DateTime? Evraktarihi { get; set; }
        public string Evrakno { get; set; }
        public int? f_int { get; set; }
        public string f_str { get; set; }
        public int? f_islemkodu { get; set; }
        public string Vergino { get; set; }
        public string fisbil_pid { get; set; }
        public string serino { get; set; }
        public Guid? fis_guid { get; set; }
        public short? Belge_Turu { get; set; }
        public int? Odeme_Sekli { get; set; }
        public string Belge_Turu_Aciklamasi { get; set; }
        public DateTime? Vade_Tarihi { get; set; }
        /// <summary>
        /// isDegisti is a nullable byte, so it holds 0 to 255 or null.
        /// </summary>
        public byte? isDegisti { get; set; }
        public string sp_id { get; set; }
    }
}
