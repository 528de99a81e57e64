/*
 * Runs caller-supplied SQL text against a caller-supplied connection string through Dapper, and
 * hands every result back as Base64 of UTF-8 JSON wrapped in a GeneralResponse. The four public
 * methods differ only in how they run the query: a row list, a first row with typed parameters, a
 * non-query with a 1/0 outcome row, and a row list after switching the database. Each method
 * checks its inputs first and opens its own connection in a using scope, so nothing is shared
 * between calls except the logger. Failures are logged with the query text and returned as a
 * generic error response rather than thrown.
 */
using Dapper;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using VELTEVIK.Common.Helpers;
using VELTEVIK.Common.Models.Erp;
using VELTEVIK.WsErp.Models;
using System.Data;
using System.Text;
using System.Text.Json;

namespace VELTEVIK.WsErp.Services
{
    /// <summary>
    /// Holds no connection or other per-call state; each method gets and disposes its own
    /// connection, so calls do not depend on each other's order.
    /// </summary>
    public class SqlService
    {
        private readonly ILogger<SqlService> _logger;
        public SqlService(ILogger<SqlService> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Returns all rows as a JSON array; for example, a query with no rows gives "[]", which is
        /// returned as "W10=".
        /// </summary>
        public async Task<GeneralResponse<string>> RunQueryForList(string RawQuery, string ConnectionString)
        {
            try
            {
                // A null RawQuery is not caught by this check: reading Length throws, and the
                // catch below turns that into the generic database error.
                if (string.IsNullOrEmpty(ConnectionString) || RawQuery.Length == 0)
                {
                    return new GeneralResponse<string>()
                    {
                        IsError = true,
                        ErrorMessage = "Lütfen veritabanı bilgilerini eksiksiz gönderin."
                    };
                }
                using var connection = DapperContext.Singleton.OpenConn(ConnectionString);
                // Rows come back as dynamic Dapper rows, which Newtonsoft serializes as objects
                // keyed by column name.
                var responseData = await connection.QueryAsync<dynamic>(RawQuery);
                string returnValue = JsonConvert.SerializeObject(responseData);

                // Count() runs over the buffered result, so logging it does not run the query
                // again.
                _logger.LogInformation($"Liste Sayısı:{responseData.Count()}");

                return new GeneralResponse<string>
                {
                    IsError = false,
                    Result = Convert.ToBase64String(Encoding.UTF8.GetBytes(returnValue))
                };
            }
            catch (Exception ex)
            {
                // Only the log gets the exception and the query text; the caller sees just the
                // fixed message and IsError.
                _logger.LogError(ex, $"RunQueryForList Method Hatası{Environment.NewLine}Sorgu:{RawQuery}");
                return new GeneralResponse<string>
                {
                    ErrorMessage = "Veritabanı erişim hatası",
                    IsError = true
                };
            }
        }

        /// <summary>
        /// Returns one row or an invoice-status list as Base64 JSON; when there are no rows the
        /// result is null, serialized as "null" and returned as "bnVsbA==".
        /// </summary>
        public async Task<GeneralResponse<string>> RunQueryForSingle(string RawQuery, List<SqlParameterModel> parameters, string ConnectionString)
        {
            try
            {
                if (string.IsNullOrEmpty(ConnectionString) || string.IsNullOrEmpty(RawQuery))
                {
                    return new GeneralResponse<string>()
                    {
                        IsError = true,
                        ErrorMessage = "Lütfen veritabanı bilgilerini eksiksiz gönderin."
                    };
                }
                using var connection = DapperContext.Singleton.OpenConn(ConnectionString);

                dynamic result;
                // A null or empty parameter list runs the query with no arguments, in the final
                // else branch.
                if (parameters != null && parameters.Count > 0)
                {
                    var args = new DynamicParameters();

                    // Only the first parameter's Key selects this batch mode, and any other
                    // parameters in the list are then ignored.
                    if (parameters.First().Key == "InvoiceListForControlDocument")
                    {
                        var responseList = new List<ControlDocumentResponse>();
                        // The value must be a boxed System.Text.Json JsonElement holding a JSON
                        // string whose text is itself a JSON array; any other shape throws and
                        // ends in the catch.
                        var documentListJson = (JsonElement)parameters.First().Value;
                        // The inner array is parsed with Newtonsoft, and a literal "null" gives a
                        // null list that fails in the foreach and lands in the catch.
                        var documentList = JsonConvert.DeserializeObject<List<ControlDocumentRequestItem>>(documentListJson.GetString());
                        foreach (var item in documentList)
                        {
                            // A fresh DynamicParameters per item stops one invoice's values from
                            // carrying over to the next run of the same query.
                            args = new DynamicParameters();
                            args.Add("InvoiceNumber", item.InvoiceNumber);
                            args.Add("TaxNumber", item.TaxNumber);

                            // RawQuery runs once per invoice, so it must use @InvoiceNumber and
                            // @TaxNumber and return a first column that Dapper can read as a
                            // string.
                            var responseData = await connection.QueryFirstOrDefaultAsync<string>(RawQuery, args);
                            responseList.Add(new ControlDocumentResponse
                            {
                                InvoiceNumber = item.InvoiceNumber,
                                IsImport = !string.IsNullOrEmpty(responseData),
                                TaxNumber = item.TaxNumber
                            });
                        }
                        result = responseList;
                        if (responseList.Count != documentList.Count)
                        {
                            return new GeneralResponse<string>()
                            {
                                IsError = true,
                                ErrorMessage = "Fatura durumları sorgulanırken hata oluştu!"
                            };
                        }
                    }
                    else
                    {
                        foreach (var item in parameters)
                        {
                            // A null value is still added, with its declared DbType, so a
                            // placeholder in the query stays bound.
                            if (item.Value != null)
                            {
                                // Each value must arrive as a JsonElement; the getter for the
                                // declared DbType throws if the JSON kind or range does not fit,
                                // e.g. 70000 for Int16, and that reaches the catch.
                                var jsonValue = (JsonElement)item.Value;
                                switch (item.DataType)
                                {
                                    case DbType.Boolean:
                                        args.Add(item.Key, jsonValue.GetBoolean(), item.DataType);
                                        break;
                                    case DbType.DateTime:
                                        args.Add(item.Key, jsonValue.GetDateTime(), item.DataType);
                                        break;
                                    case DbType.Decimal:
                                        args.Add(item.Key, jsonValue.GetDecimal(), item.DataType);
                                        break;
                                    case DbType.Double:
                                        args.Add(item.Key, jsonValue.GetDouble(), item.DataType);
                                        break;
                                    case DbType.Guid:
                                        // Guids are expected as JSON strings and parsed here, so a
                                        // malformed Guid text throws.
                                        args.Add(item.Key, Guid.Parse(jsonValue.GetString()), item.DataType);
                                        break;
                                    case DbType.Int16:
                                        args.Add(item.Key, jsonValue.GetInt16(), item.DataType);
                                        break;
                                    case DbType.Int32:
                                        args.Add(item.Key, jsonValue.GetInt32(), item.DataType);
                                        break;
                                    case DbType.Int64:
                                        args.Add(item.Key, jsonValue.GetInt64(), item.DataType);
                                        break;
                                    case DbType.String:
                                        args.Add(item.Key, jsonValue.GetString(), item.DataType);
                                        break;
                                    // Any DbType not listed is read as a JSON string, so those
                                    // values must be sent as strings.
                                    default:
                                        args.Add(item.Key, jsonValue.GetString(), item.DataType);
                                        break;
                                }
                            }
                            else
                            {
                                args.Add(item.Key, null, item.DataType);
                            }

                        }

                        // Only the first row is kept; further rows are read past and lost.
                        result = await connection.QueryFirstOrDefaultAsync(RawQuery, args);
                    }
                }
                else
                {
                    result = await connection.QueryFirstOrDefaultAsync(RawQuery);
                }

                // The JSON of a single dynamic row is an object keyed by column name, not an array
                // as in RunQueryForList.
                var resultAsString = JsonConvert.SerializeObject(result);
                return new()
                {
                    IsError = false,
                    Result = Convert.ToBase64String(Encoding.UTF8.GetBytes(resultAsString))
                };

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"RunQueryForSingle Method Hatası{Environment.NewLine}Sorgu:{RawQuery}");
                return new GeneralResponse<string>
                {
                    ErrorMessage = "Veritabanı erişim hatası",
                    IsError = true
                };
            }
        }
        /// <summary>
        /// Runs a non-query and reports only whether it affected rows; the SQL's own output is not
        /// returned.
        /// </summary>
        public async Task<GeneralResponse<string>> RunQueryForExecute(string RawQuery, List<SqlParameterModel> parameters, string ConnectionString)
        {
            try
            {
                if (string.IsNullOrEmpty(ConnectionString) || string.IsNullOrEmpty(RawQuery) )
                {
                    return new GeneralResponse<string>()
                    {
                        IsError = true,
                        ErrorMessage = "Lütfen veritabanı bilgilerini eksiksiz gönderin."
                    };
                }
                using var connection = DapperContext.Singleton.OpenConn(ConnectionString);
                // Holds the affected-row count from ExecuteAsync; zero stays the value if nothing
                // changed.
                var executeResult = 0;
                if (parameters != null && parameters.Count > 0)
                {
                    var args = new DynamicParameters();
                    // Builds the arguments the same way as RunQueryForSingle: a JsonElement read
                    // by DbType, with nulls bound as typed nulls.
                    foreach (var item in parameters)
                    {
                        if(item.Value != null)
                        {
                            var jsonValue = (JsonElement)item.Value;
                            switch (item.DataType)
                            {
                                case DbType.Boolean:
                                    args.Add(item.Key, jsonValue.GetBoolean(), item.DataType);
                                    break;
                                case DbType.DateTime:
                                    args.Add(item.Key, jsonValue.GetDateTime(), item.DataType);
                                    break;
                                case DbType.Decimal:
                                    args.Add(item.Key, jsonValue.GetDecimal(), item.DataType);
                                    break;
                                case DbType.Double:
                                    args.Add(item.Key, jsonValue.GetDouble(), item.DataType);
                                    break;
                                case DbType.Guid:
                                    args.Add(item.Key, Guid.Parse(jsonValue.GetString()), item.DataType);
                                    break;
                                case DbType.Int16:
                                    args.Add(item.Key, jsonValue.GetInt16(), item.DataType);
                                    break;
                                case DbType.Int32:
                                    args.Add(item.Key, jsonValue.GetInt32(), item.DataType);
                                    break;
                                case DbType.Int64:
                                    args.Add(item.Key, jsonValue.GetInt64(), item.DataType);
                                    break;
                                case DbType.String:
                                    args.Add(item.Key, jsonValue.GetString(), item.DataType);
                                    break;
                                default:
                                    args.Add(item.Key, jsonValue.GetString(), item.DataType);
                                    break;
                            }
                        }
                        else
                        {
                            args.Add(item.Key, null, item.DataType);
                        }
                        
                    }

                    // ExecuteAsync returns the number of rows affected as reported by the
                    // provider.
                    executeResult = await connection.ExecuteAsync(RawQuery, args);
                }
                else
                {
                    executeResult = await connection.ExecuteAsync(RawQuery);
                }

                dynamic result;
                // Any positive count maps to 1, while zero or a negative count, such as -1 when
                // the provider reports no count, maps to 0.
                if (executeResult > 0)
                {
                    // The outcome is produced by a second query on the same connection, so the
                    // caller gets a row shaped like the other methods' results, serialized as an
                    // object with an ExecuteResponse field.
                    result =  await connection.QueryFirstOrDefaultAsync("SELECT 1 AS ExecuteResponse");
                }
                else
                {
                    result = await connection.QueryFirstOrDefaultAsync("SELECT 0 AS ExecuteResponse");
                }
                var resultAsString = JsonConvert.SerializeObject(result);
                return new() { 
                    IsError = false,
                    Result = Convert.ToBase64String(Encoding.UTF8.GetBytes(resultAsString))
                };
                
            }
            catch (Exception ex)
            {

                _logger.LogError(ex, $"RunQueryForExecute Method Hatası{Environment.NewLine}Sorgu:{RawQuery}");
                return new GeneralResponse<string>
                {
                    ErrorMessage = "Veritabanı erişim hatası",
                    IsError = true
                };
            }
        }

        /// <summary>
        /// Same as RunQueryForList but runs the query inside the named database on that server
        /// connection.
        /// </summary>
        public async Task<GeneralResponse<string>> RunQueryForListWithChangeDatabase(string RawQuery, string ConnectionString, string DatabaseName)
        {
            try
            {
                // DatabaseName is not checked here; a null or unknown name fails in ChangeDatabase
                // and ends in the catch.
                if (string.IsNullOrEmpty(ConnectionString) || string.IsNullOrEmpty(RawQuery))
                {
                    return new GeneralResponse<string>()
                    {
                        IsError = true,
                        ErrorMessage = "Lütfen veritabanı bilgilerini eksiksiz gönderin."
                    };
                }
                using var connection = DapperContext.Singleton.OpenConn(ConnectionString);
                connection.Open();
                // The switch must come before the query so that unqualified table names in
                // RawQuery resolve in DatabaseName.
                connection.ChangeDatabase(DatabaseName);

                var responseData = await connection.QueryAsync<dynamic>(RawQuery);
                string returnValue = JsonConvert.SerializeObject(responseData);

                return new GeneralResponse<string>
                {
                    IsError = false,
                    Result = Convert.ToBase64String(Encoding.UTF8.GetBytes(returnValue))
                };
            }
            catch (Exception ex)
            {
                // As in the other methods, the query text goes only to the log, and the caller
                // gets the generic error response.
                _logger.LogError(ex, $"RunQueryForListWithChangeDatabase Method Hatası{Environment.NewLine}Sorgu:{RawQuery}");
                return new GeneralResponse<string>
                {
                    ErrorMessage = "Veritabanı erişim hatası",
                    IsError = true
                };
            }
        }
    }
}
