/*
 * Hands out SQL Server connections from one lazily created shared instance. OpenConn returns a
 * new, unopened SqlConnection that the caller owns and must dispose, as ReportTempUtil does with
 * using blocks.
 */
using System.Data;
using System.Data.SqlClient;

namespace VELTEVIK.Common.Helpers
{
    /// <summary>
    /// Dapper için gerekli olan connection ı verir.
    /// </summary>
    public class DapperContext : IDisposable
    {
        private static DapperContext _customDbFactory;
        private static readonly object _lock = new object();
        public DapperContext()
        {

        }

        /// <summary>
        /// The outer null check skips the lock once the instance exists; the inner check stops two
        /// threads that both passed the first check from each creating one.
        /// </summary>
        public static DapperContext Singleton
        {
            get
            {
                if (_customDbFactory == null)
                {
                    lock (_lock)
                    {
                        if (_customDbFactory == null)
                            _customDbFactory = new DapperContext();
                    }
                }
                return _customDbFactory;
            }
        }
        public IDbConnection OpenConn(string ConnectionString)
        {
            // The connection is returned closed; Dapper opens a closed connection for the duration
            // of each query.
            return new SqlConnection(ConnectionString);
        }

        public void Dispose()
        {
        }
    }
}
