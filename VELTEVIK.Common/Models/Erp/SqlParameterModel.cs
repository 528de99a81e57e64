/*
 * Holds one named query parameter: its key, its boxed value and its DbType.
 */
namespace VELTEVIK.Common.Models.Erp
{
    public class SqlParameterModel
    {
        public string Key { get; set; }
        public object Value { get; set; }
        public System.Data.DbType DataType { get; set; }
    }
}
