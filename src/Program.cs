/*
 * Builds and runs the ASP.NET Core host with controllers, Swagger in development, two CORS
 * policies of which "AllowAll" is applied, and a middleware that takes over WebSocket requests.
 * The host can also run as a Windows service. Any exception during startup or while running is
 * logged, and Main then returns.
 */
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using System;
using System.Net.WebSockets;
using System.Text;
using Vellevia.SharePrint.Services.Handler;
using Vellevia.SharePrint.ShareModules.Helpers;

namespace Vellevia.SharePrint.Services
{
    public class Program
    {
        public static void Main(string[] args)
        {
            try
            {
                // 在 .NET 6/8 的某些环境(尤其 Linux / Windows Nano / Alpine / Docker)中,CodePages 编码并不会自动注册
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

                var builder = WebApplication.CreateBuilder(args);
                builder.Services.AddControllers();
                builder.Services.AddEndpointsApiExplorer();
                builder.Services.AddSwaggerGen();
                builder.Services.AddCorsSetup();
                builder.Services.AddCors(options =>
                {
                    options.AddPolicy("AllowAll", builder =>
                    {
                        builder.AllowAnyOrigin()
                               .AllowAnyMethod()
                               .AllowAnyHeader();
                    });
                });
                // Outside the Windows service manager this call changes nothing, so the same
                // binary also runs from a console.
                builder.Host.UseWindowsService();
                var app = builder.Build();
                app.UseWebSockets();
                // Every WebSocket request, whatever its path, is accepted here before routing and
                // handled by its own WebSocketHandler until that handler's task finishes; other
                // requests continue down the pipeline.
                app.Use(async (context, next) =>
                {
                    if (context.WebSockets.IsWebSocketRequest)
                    {
                        WebSocket webSocket = await context.WebSockets.AcceptWebSocketAsync();
                        WebSocketHandler handler = new WebSocketHandler();
                        await handler.HandleWebSocketCommunication(webSocket);
                    }
                    else
                    {
                        await next();
                    }
                });

                if (app.Environment.IsDevelopment())
                {
                    app.UseSwagger();
                    app.UseSwaggerUI();
                }

                app.UseAuthorization();
                app.MapControllers();
                app.UseCors("AllowAll");
                app.Run();
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex.ToString());
            }
        }
    }
}
