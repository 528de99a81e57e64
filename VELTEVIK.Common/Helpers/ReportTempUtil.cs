/*
 * Manages the dbo.ReportTemp staging rows of a report. AddInvoicesToTemp stores each invoice's XML
 * as UTF-8 bytes under the report ID in one transaction. GetTotalInvoiceCount and
 * GetInvoicesFromTemp read the rows back, the count first and then page by page, and ClearTemp
 * deletes them. Each method opens its own connection through DapperContext.Singleton and disposes
 * it at the end. The read methods catch every error and return 0 or null instead.
 */
using Dapper;
using VELTEVIK.Common.Models;
using System.Data;
using System.Text;

namespace VELTEVIK.Common.Helpers
{
    public class ReportTempUtil
    {
        private readonly string _connectionString;
        public ReportTempUtil(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Temp tablosunda girilen ReportID nin faturalarının sayısını döndürür
        /// </summary>
        /// <param name="ReportID">Sorgulanacak ReportID</param>
        /// <returns>Int olarak faturaların toplam sayısını döndürür(Hata olduğu zaman 0 döndürür)</returns>
        public async Task<int> GetTotalInvoiceCount(long ReportID)
        {
            try
            {
                using (IDbConnection db = DapperContext.Singleton.OpenConn(_connectionString))
                {
                    // COUNT(UUID) counts rows whose UUID is not null; a report with no rows gives
                    // 0.
                    return await db.QueryFirstOrDefaultAsync<int>("SELECT COUNT(UUID) FROM dbo.ReportTemp WHERE ReportID = @ReportID", new { ReportID });
                }
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Sadece raporlama modülü için 100 adet fatura döndürür
        /// </summary>
        /// <param name="ReportID">Faturaların getirileceği ReportID</param>
        /// <param name="Skip">Kaçıncı 100 lük skyip olduğu</param>
        /// <returns>100 er faturalardan oluşan liste döndürür</returns>
        public async Task<IEnumerable<ReportTemp>> GetInvoicesFromTemp(long ReportID, int Skip)
        {
            try
            {
                using (IDbConnection db = DapperContext.Singleton.OpenConn(_connectionString))
                {
                    string query = @"SELECT * FROM dbo.ReportTemp
                               WHERE ReportID = @ReportID
                               ORDER BY UUID 
                               OFFSET @Taken ROWS
                               FETCH NEXT 100 ROWS ONLY";

                    // Skip is a page index: Skip 2 gives OFFSET 200, that is rows 201 to 300 in
                    // UUID order. The ORDER BY is required by OFFSET/FETCH and keeps pages from
                    // overlapping between calls.
                    return await db.QueryAsync<ReportTemp>(query, new { ReportID, Taken = 100 * Skip });
                }
            }
            catch
            {
                // Null on failure, unlike an empty sequence, which means no rows on that page.
                return null;
            }
        }

        /// <summary>
        /// Dapper runs the insert once per list element and sums the affected rows. Any failure,
        /// such as a null XmlContent making GetBytes throw, rolls back every insert and returns
        /// false.
        /// </summary>
        public async Task<bool> AddInvoicesToTemp(long ReportID, List<ReportRequestModel> invoices)
        {

            using (IDbConnection db = DapperContext.Singleton.OpenConn(_connectionString))
            {
                // Opened explicitly because BeginTransaction needs an open connection.
                db.Open();
                using (var transaction = db.BeginTransaction())
                {
                    try
                    {
                        List<ReportTemp> insertList = new();

                        invoices.ForEach(c =>
                        {
                            insertList.Add(new ReportTemp
                            {
                                ReportID = ReportID,
                                InvoiceContent = Encoding.UTF8.GetBytes(c.XmlContent),
                                UUID = c.UUID
                            });
                        });

                        var sql = "INSERT INTO dbo.ReportTemp ( ReportID, UUID, InvoiceContent ) VALUES ( @ReportID, @UUID, @InvoiceContent )";

                        int rowCount = await db.ExecuteAsync(sql, insertList, transaction);
                        transaction.Commit();
                        // An empty invoice list inserts nothing, commits, and still returns false.
                        if (rowCount > 0) return true;
                        return false;

                    }
                    catch
                    {
                        transaction.Rollback();
                        return false;
                    }
                }

            }
        }

        /// <summary>
        /// Unlike the read methods, errors here propagate to the caller.
        /// </summary>
        public async Task ClearTemp(long ReportID)
        {
            try
            {
                using (IDbConnection db = DapperContext.Singleton.OpenConn(_connectionString))
                {
                    await db.ExecuteAsync("DELETE FROM dbo.ReportTemp WHERE ReportID = @ReportID", new { ReportID });
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
