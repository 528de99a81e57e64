/*
 * Defines two flat property bags with no logic: FaturaIsleModel holds header values and
 * FaturaKalemIsleModel holds the values of one line. No property links the two classes by
 * reference. Totals, tax and discount values are stored as given and are never checked against
 * each other.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace VELTEVIK.Common.Models.Erp.ZirveModels
{
    public class FaturaIsleModel
    {
        public DateTime EVRAKTAR { get; set; }
        public string EVRAKNO { get; set; }
        public string CARIADI { get; set; }
        public string CRK { get; set; }
        public string paraBirimi { get; set; }
        /// <summary>
        /// GENELTOPLAM and TOPLAMKDV are float, which keeps only about seven significant digits;
        /// for example, 12345678.9 stored here reads back as 12345679.
        /// </summary>
        public float GENELTOPLAM { get; set; }
        public double dovizKuru { get; set; }
        public float TOPLAMKDV { get; set; }
        public string faturaTipi { get; set; }
        public string CARIP_ID { get; set; }
        /// <summary>
        /// CARIREF and P_ID are the only members of this class declared as string?.
        /// </summary>
        public string? CARIREF { get; set; }
        public string? P_ID { get; set; }
    }

    public class FaturaKalemIsleModel
    {
        public string StokTipi { get; set; }
        public string StokKodu { get; set; }
        public string StokAdiUBL { get; set; }
        public float Miktar { get; set; }
        public string ParaBirimi { get; set; }
        public float BirimFiyat { get; set; }
        /// <summary>
        /// DovizKuru is float here but double on FaturaIsleModel, so a rate copied from there to
        /// here loses precision beyond about seven digits.
        /// </summary>
        public float DovizKuru { get; set; }
        public float KdvOrani { get; set; }
        public float KdvTutari { get; set; }
        public float IskontoOrani { get; set; }
        public float IskontoTutari { get; set; }
        public string FaturaNumarasi { get; set; }
        /// <summary>
        /// KalemID, GiderRef, StokRef and CariRef are non-nullable ints and read 0 when never set.
        /// </summary>
        public int KalemID { get; set; }
        public string FaturaUUID { get; set; }
        public float GenelToplam { get; set; }
        public string? STOKP_ID { get; set; }
        /// <summary>
        /// FaturaTarihi is a non-nullable DateTime, so it reads DateTime.MinValue if it is never
        /// assigned.
        /// </summary>
        public DateTime FaturaTarihi { get; set; }
        public int GiderRef { get; set; }
        public int StokRef { get; set; }
        public int CariRef { get; set; }
        public string? birim { get; set; }
        public string? FaturaTipi { get; set; }
    }
}
