using Microsoft.AspNetCore.Http;
using System.Net.Sockets;

namespace VELTEVIK.Common.Helpers
{
    public static class RequestIpAddressExtensions
    {
        /// <summary>
        /// Checks the Cloudflare header first, then X-Forwarded-For, then the socket address. For
        /// X-Forwarded-For, the first address of the header's comma-separated list is returned.
        /// </summary>
        public static string GetIpAddress(this HttpContext request)
        {
            if (request.Request.Headers.TryGetValue("CF-CONNECTING-IP", out var cfIp) &&
                           cfIp.FirstOrDefault() is { } cloudFlareIp)
            {
                return cloudFlareIp;
            }

            if (request.Request.Headers.TryGetValue("X-Forwarded-For", out var forwardedFor) &&
                forwardedFor.FirstOrDefault() is { } realIp)
            {
                return realIp.Split(',')[0].Trim();
            }

            return request.Connection.RemoteIpAddress.MapToIPv4().ToString();

        }
    }
}
