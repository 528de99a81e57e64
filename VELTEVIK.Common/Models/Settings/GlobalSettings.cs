/*
 * Plain string settings: a connection string, two service base URLs, and the three Jwt values
 * (key, issuer and audience).
 */
namespace VELTEVIK.Common.Models.Settings
{
    public class GlobalSettings
    {
        public string ConnectionString { get; set; }

        public string IntegratorBaseUrl { get; set; }

        public string JwtKey { get; set; }

        public string JwtIssuer { get; set; }

        public string JwtAudience { get; set; }

        public string TebligatServiceBaseUrl { get; set; }
    }
}
