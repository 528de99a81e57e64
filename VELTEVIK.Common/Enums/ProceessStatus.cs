using System.ComponentModel.DataAnnotations;

namespace VELTEVIK.Common.Enums
{
    /// <summary>
    /// İşlem sonucunun durumu
    /// </summary>
    public enum ProceessStatus
    {
        /// <summary>
        /// Başarılı
        /// </summary>
        Success,
        /// <summary>
        /// Dikkat
        /// </summary>
        Warning,
        /// <summary>
        /// Hata
        /// </summary>
        Error,

    }
}
