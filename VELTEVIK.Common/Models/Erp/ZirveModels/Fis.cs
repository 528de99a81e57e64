/*
 * Fis holds one header record with mostly nullable typed fields, and FisKalem holds one line.
 * FisIsleModel groups a Fis with a list of FisKalem and an Aciklama text. Every FisKalem property
 * is a string, including values that Fis types as dates or numbers, such as Fistar and Islemtipi.
 * Any conversion between the two shapes therefore has to parse or format those values.
 */
using System;
using System.Collections.Generic;

namespace VELTEVIK.Common.Models.Erp.ZirveModels
{
    public class Fis
    {
        public DateTime? Fistar { get; set; }
        public string Fistur { get; set; }
        public string Fisno { get; set; }
        public int? Yevno { get; set; }
        /// <summary>
        /// Refno is the only non-nullable numeric member of Fis, so it reads 0 when unset, while
        /// the other numbers read null.
        /// </summary>
        public int Refno { get; set; }
        public string Sube { get; set; }
        public decimal? Btop { get; set; }
        public decimal? Atop { get; set; }
        public string Nereden { get; set; }
        public string Ekaciklama { get; set; }
        public string Ozkod { get; set; }
        public short? Islemtipi { get; set; }
        public int? Eynm { get; set; }
        public short? Eynmk { get; set; }
        public short? Cmiorbmi { get; set; }
        public string Masrafmerkezi { get; set; }
        public string Onaylimi { get; set; }
        public string Fisekilit { get; set; }
        public DateTime? Kayittarihi { get; set; }
        public long? Kontrolno { get; set; }
        public short? Fissilmekodu { get; set; }
        public string fisbil_pid { get; set; }
        public Guid? fis_guid { get; set; }
    }
    public class FisIsleModel
    {
        public Fis Fis { get; set; }
        /// <summary>
        /// FisKalemList has no initializer, so it stays null until the caller assigns a list.
        /// </summary>
        public List<FisKalem> FisKalemList { get; set; }
        public string Aciklama { get; set; }
    }

    public class FisKalem
    {
        /// <summary>
        /// Refno is a string here, while Fis.Refno is an int.
        /// </summary>
        public string Refno { get; set; }
        public string Tip { get; set; }
        public string Gmkod { get; set; }
        public string Refno2 { get; set; }
        public string Fistar { get; set; }
        public string Fistur { get; set; }
        public string Fisno { get; set; }
        public string Aciklama { get; set; }
        public string Miktar { get; set; }
        public string Borclu { get; set; }
        public string Alacakli { get; set; }
        public string Stk { get; set; }
        public string Islemtipi { get; set; }
        public string Evraktarihi { get; set; }
        public string Evrakno { get; set; }
        public string Vergino { get; set; }
        public string Belge_Turu { get; set; }
        public string Dovizadi { get; set; }
        public string Doviz { get; set; }
        public string Odeme_Sek { get; set; }
    }
}
