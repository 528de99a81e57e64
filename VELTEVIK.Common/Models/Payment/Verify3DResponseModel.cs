namespace VELTEVIK.Common.Models.Payment
{
    public class Verify3DResponseModel
    {
        /// <summary>
        /// Sonuc is kept as an int and not a bool, so a value other than 0 or 1 still deserializes;
        /// callers must test for 1 rather than for nonzero.
        /// </summary>
        public int Sonuc { get; set; } // 0: Başarısız, 1: Başarılı
        public string Sonuc_Ack { get; set; } // Banka tarafından dönen mesaj veya bilgi
        public string Dekont_ID { get; set; } // Pay-Tr tarafından üretilen dekont ID
        public string Siparis_ID { get; set; } // Sipariş referans numarası
        public string UCD_MD { get; set; } // 3D doğrulama için hash
        public string Bank_Trans_ID { get; set; } // Bankanın transaction referans numarası
        public string Bank_AuthCode { get; set; } // Bankanın authorization code bilgisi
        public string Bank_HostMsg { get; set; } // Bankanın host mesaj bilgisi
        public string Bank_Extra { get; set; } // Bankadan dönen ekstra bilgiler
        /// <summary>
        /// This is a numeric code, unlike the other bank fields, so a missing value reads as 0 and
        /// cannot be told apart from a real 0.
        /// </summary>
        public int Bank_Sonuc_Kod { get; set; } // Bankanın iç işleyiş kodu
        public string Bank_HostRefNum { get; set; } // Bankanın host referans numarası
    }
}
