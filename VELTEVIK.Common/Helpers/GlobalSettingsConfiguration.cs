/*
 * Builds GlobalSettings from application configuration as an extension on IConfiguration. It picks
 * the connection string by hosting environment and copies the other values by key; a missing key
 * leaves its property null.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using VELTEVIK.Common.Models.Settings;

namespace VELTEVIK.Common.Helpers
{
    public static class GlobalSettingsConfiguration
    {
        public static GlobalSettings FillSettings(this IConfiguration configuration, IHostEnvironment env)
        {

            // Only the Development environment uses TestConnection; every other environment,
            // Staging included, uses DefaultConnection.
            var connectionString = env.IsDevelopment() ? configuration.GetConnectionString("TestConnection") : configuration.GetConnectionString("DefaultConnection");

            return new GlobalSettings()
            {
                ConnectionString = connectionString,
                IntegratorBaseUrl = configuration["BaseUrl"],
                JwtKey = configuration["Jwt:Key"],
                JwtIssuer = configuration["Jwt:Issuer"],
                JwtAudience = configuration["Jwt:Audience"],
                TebligatServiceBaseUrl = configuration["ServiceAddress:TebligatServiceBaseUrl"],
            };
        }
    }
}
