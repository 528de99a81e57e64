/*
 * Generic wrapper carrying a T result alongside an error flag and message, each set separately.
 */
namespace VELTEVIK.WsErp.Models
{
    public class GeneralResponse<T>
    {
        public T Result { get; set; }

        public string ErrorMessage { get; set; }

        public bool IsError { get; set; }
    }
}
