// Stand-in for the real-time hub that commands the ERP agents, for local runs and tests only.
// Agents join with Join(ErpCode, Version); POST /{method} with a GeneralHubModelV2 as JSON sends it
// to the agent joined under that model's ErpCode and answers with the agent's reply (404: none joined).
// Usage: dotnet run --project stubs/HubStandIn -- --urls http://127.0.0.1:5100
using System.Collections.Concurrent;
using Microsoft.AspNetCore.SignalR;
using VELTEVIK.Common.Models.Hub;

namespace HubStandIn
{
    public class Program
    {
        public static void Main(string[] args) => Build(args).Run();

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.AddFilter("Microsoft", LogLevel.Warning);
            builder.Services.AddSignalR(options => options.MaximumReceiveMessageSize = null);
            builder.Services.AddSingleton<JoinedAgents>();
            var app = builder.Build();
            app.MapHub<ErpHub>("/erphub");
            app.MapPost("/{method}", async (string method, GeneralHubModelV2 model, JoinedAgents agents, IHubContext<ErpHub> hub, CancellationToken cancellationToken) =>
            {
                if (model.ErpCode == null || !agents.TryGetValue(model.ErpCode, out var connectionId))
                    return Results.NotFound($"No agent joined under ErpCode '{model.ErpCode}'.");
                return Results.Ok(await hub.Clients.Client(connectionId).InvokeAsync<GeneralHubModelV2>(method, model, cancellationToken));
            });
            return app;
        }
    }

    /// <summary>
    /// The connection of each joined agent, by its ErpCode.
    /// </summary>
    public class JoinedAgents : ConcurrentDictionary<string, string>
    {
    }

    public record AgentJoin(string ErpCode, int Version);

    public class ErpHub(JoinedAgents agents, ILogger<ErpHub> logger) : Hub
    {
        public void Join(AgentJoin agent)
        {
            agents[agent.ErpCode] = Context.ConnectionId;
            logger.LogInformation("Agent {ErpCode} (version {Version}) joined", agent.ErpCode, agent.Version);
        }
    }
}
