namespace VELTEVIK.Common.Models
{
    /// <summary>
    /// Generic reply wrapper of the library; IsOk and IsError tell success apart, and Result stays
    /// default on error.
    /// </summary>
    public class GeneralResponse<T>
    {
        public T Result { get; set; }

        public string ErrorMessage { get; set; }

        public bool IsError { get; set; }

        public bool IsOk { get; set; }
    }
}
