using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using VELTEVIK.WsErp.Models;
using VELTEVIK.WsErp.Services;

namespace VELTEVIK.WsErp
{
    public class Program
    {
        public static void Main(string[] args) => CreateHost(args).Run();

        /// <summary>
        /// Settings come from appsettings.json beside the program (sections named after ConfigModel and
        /// ErpSettings), the environment and the command line.
        /// </summary>
        public static IHost CreateHost(string[] args)
        {
            var builder = Host.CreateApplicationBuilder(new HostApplicationBuilderSettings { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.Services.Configure<ConfigModel>(builder.Configuration.GetSection(nameof(ConfigModel)));
            builder.Services.Configure<ErpSettings>(builder.Configuration.GetSection(nameof(ErpSettings)));
            builder.Services.AddSingleton<SqlService>();
            builder.Services.AddHostedService<ErpHubWorker>();
            return builder.Build();
        }
    }
}
