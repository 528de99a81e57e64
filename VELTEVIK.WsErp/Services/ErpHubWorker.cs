/*
 * Keeps this agent joined to a SignalR hub and runs the hub's SQL requests on the ERP database
 * through SqlService. ExecuteAsync first registers four handlers, each named after a SqlService
 * method. Each handler decodes the request's RawSql bytes as UTF-8, calls that method with the
 * ErpSettings connection string, and returns the same model with Response filled in. It then
 * starts the connection and calls Join, retrying every five seconds until both succeed. After that
 * it only waits until the host stops, and the await using then disposes the connection.
 */
using System.Text;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using VELTEVIK.Common.Models.Hub;
using VELTEVIK.WsErp.Models;

namespace VELTEVIK.WsErp.Services
{
    /// <summary>
    /// Joins the hub at ConfigModel.ErpHubAddress and answers its SQL requests through SqlService:
    /// each request comes back with Response set to SqlService's reply as JSON.
    /// </summary>
    public class ErpHubWorker : BackgroundService
    {
        private readonly SqlService _sqlService;
        private readonly ConfigModel _config;
        private readonly ErpSettings _erpSettings;
        private readonly ILogger<ErpHubWorker> _logger;

        public ErpHubWorker(SqlService sqlService, IOptions<ConfigModel> config, IOptions<ErpSettings> erpSettings, ILogger<ErpHubWorker> logger)
        {
            _sqlService = sqlService;
            _config = config.Value;
            _erpSettings = erpSettings.Value;
            _logger = logger;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            await using var connection = new HubConnectionBuilder().WithUrl(_config.ErpHubAddress).Build();
            connection.On<GeneralHubModelV2, GeneralHubModelV2>(nameof(SqlService.RunQueryForList),
                model => Answer(model, _sqlService.RunQueryForList(RawSql(model), _erpSettings.ConnectionString)));
            connection.On<GeneralHubModelV2, GeneralHubModelV2>(nameof(SqlService.RunQueryForSingle),
                model => Answer(model, _sqlService.RunQueryForSingle(RawSql(model), model.parameters, _erpSettings.ConnectionString)));
            connection.On<GeneralHubModelV2, GeneralHubModelV2>(nameof(SqlService.RunQueryForExecute),
                model => Answer(model, _sqlService.RunQueryForExecute(RawSql(model), model.parameters, _erpSettings.ConnectionString)));
            connection.On<GeneralHubModelV2, GeneralHubModelV2>(nameof(SqlService.RunQueryForListWithChangeDatabase),
                model => Answer(model, _sqlService.RunQueryForListWithChangeDatabase(RawSql(model), _erpSettings.ConnectionString, model.DatabaseName)));

            // The hub may come up after the agent, so joining is tried again until it succeeds.
            while (true)
            {
                try
                {
                    await connection.StartAsync(stoppingToken);
                    var version = typeof(ErpHubWorker).Assembly.GetName().Version.Major;
                    await connection.InvokeAsync("Join", new HubConnectionModel { ErpCode = _config.ErpCode, Version = version }, stoppingToken);
                    _logger.LogInformation($"Hub'a bağlanıldı: {_config.ErpHubAddress}, ErpCode: {_config.ErpCode}");
                    break;
                }
                catch (Exception ex) when (!stoppingToken.IsCancellationRequested)
                {
                    // The when filter lets a failure caused by shutdown end the method instead of
                    // being retried; any other failure of StartAsync or Join is logged and
                    // retried.
                    _logger.LogWarning($"Hub'a bağlanılamadı: {ex.Message}");
                    // StartAsync throws unless the connection is Disconnected, so a connection
                    // that started but then failed in Join is stopped before the next attempt.
                    if (connection.State != HubConnectionState.Disconnected) await connection.StopAsync(stoppingToken);
                    await Task.Delay(TimeSpan.FromSeconds(5), stoppingToken);
                }
            }
            // Requests are answered by the registered handlers, so this wait only keeps the
            // service running; cancelling stoppingToken ends it with an exception.
            await Task.Delay(Timeout.Infinite, stoppingToken);
        }

        /// <summary>
        /// A null RawSql makes Encoding.GetString throw, which fails that handler's invocation.
        /// </summary>
        private static string RawSql(GeneralHubModelV2 model) => Encoding.UTF8.GetString(model.RawSql);

        /// <summary>
        /// Awaits the SqlService reply and serializes the whole GeneralResponse (Result,
        /// ErrorMessage, IsError and IsOk) into Response. The request model itself is returned, so
        /// its other fields go back unchanged.
        /// </summary>
        private static async Task<GeneralHubModelV2> Answer(GeneralHubModelV2 model, Task<GeneralResponse<string>> reply)
        {
            model.Response = JsonConvert.SerializeObject(await reply);
            return model;
        }
    }
}
