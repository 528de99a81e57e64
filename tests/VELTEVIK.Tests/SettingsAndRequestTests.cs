/*
 * Checks two helper extensions with fixed inputs. FillSettings maps configuration to settings
 * according to the hosting environment, and GetIpAddress picks a client address from request
 * headers or the connection. Neither needs a server: a default HTTP context and a
 * HostingEnvironment with only its name set are enough.
 */
using System.Net;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting.Internal;
using VELTEVIK.Common.Helpers;
using Xunit;

namespace VELTEVIK.Tests
{
    public class SettingsAndRequestTests
    {
        /// <summary>
        /// The test and live connection strings hold different values, so the asserted one shows
        /// which connection the environment chose.
        /// </summary>
        private static readonly IConfiguration Configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string>
            {
                ["ConnectionStrings:TestConnection"] = "test-db",
                ["ConnectionStrings:DefaultConnection"] = "live-db",
                ["BaseUrl"] = "https://integrator",
                ["Jwt:Key"] = "key",
                ["Jwt:Issuer"] = "issuer",
                ["Jwt:Audience"] = "audience",
                ["ServiceAddress:TebligatServiceBaseUrl"] = "https://tebligat",
            })
            .Build();

        [Theory]
        [InlineData("Development", "test-db")]
        [InlineData("Production", "live-db")]
        public void FillSettings_TakesTheEnvironmentsConnectionAndTheOtherKeys(string environment, string connection)
        {
            // Development must pick TestConnection and Production DefaultConnection; the other
            // keys are copied whatever the environment.
            var settings = Configuration.FillSettings(new HostingEnvironment { EnvironmentName = environment });

            Assert.Equal(connection, settings.ConnectionString);
            Assert.Equal("https://integrator", settings.IntegratorBaseUrl);
            Assert.Equal("key", settings.JwtKey);
            Assert.Equal("issuer", settings.JwtIssuer);
            Assert.Equal("audience", settings.JwtAudience);
            Assert.Equal("https://tebligat", settings.TebligatServiceBaseUrl);
        }

        [Theory]
        [InlineData("198.51.100.7", "203.0.113.9", "198.51.100.7")]
        [InlineData(null, "203.0.113.9", "203.0.113.9")]
        [InlineData(null, null, "192.0.2.1")]
        public void GetIpAddress_PrefersCloudflareThenForwardedForThenSocket(string cloudflare, string forwardedFor, string expected)
        {
            var context = new DefaultHttpContext();
            // The socket address is stored as an IPv4-mapped IPv6 address while the expected value
            // is plain IPv4, so the helper must unmap it.
            context.Connection.RemoteIpAddress = IPAddress.Parse("192.0.2.1").MapToIPv6();
            // Headers are set only when given, so each row removes one more source:
            // CF-CONNECTING-IP wins, then X-Forwarded-For, then the socket address.
            if (cloudflare != null) context.Request.Headers["CF-CONNECTING-IP"] = cloudflare;
            if (forwardedFor != null) context.Request.Headers["X-Forwarded-For"] = forwardedFor;

            Assert.Equal(expected, context.GetIpAddress());
        }
    }
}
