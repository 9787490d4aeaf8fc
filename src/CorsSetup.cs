/*
 * Registers a CORS policy named "CorsIpAccess" that admits only loopback origins, with any method,
 * any header and credentials.
 */
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Vellevia.SharePrint.Services
{
    public static class CorsSetup
    {
        public static void AddCorsSetup(this IServiceCollection services)
        {
            if (services == null) throw new ArgumentNullException(nameof(services));

            // Only an origin whose host is loopback passes; a value that isn't an absolute URI
            // fails TryCreate and is refused.
            services.AddCors(c => c.AddPolicy("CorsIpAccess", policy => policy
                                         .SetIsOriginAllowed(host => Uri.TryCreate(host, UriKind.Absolute, out Uri? origin) && origin.IsLoopback)
                                         .AllowAnyMethod()
                                         .AllowAnyHeader()
                                         .AllowCredentials())
                                         );
        }
    }
}
