/*
 * Starts a local ASP.NET Core Kestrel host on the IPv4 and IPv6 loopback addresses and serves an
 * HTML page and a JavaScript bundle from the "firebase" folder under the app base directory.
 * RunLocalWebServiceAsync blocks until the host has started and returns null if startup throws.
 * The returned app is later passed to StopLocalWebServiceAsync.
 */
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using QECommon;

namespace QEService
{
    public class Firebase
    {
        // Start local server webapp and return the webapp.
        public static WebApplication? RunLocalWebServiceAsync()
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions()
            {
                ContentRootPath = UtilPath.GetCurrentProcessFolder()
            });

            builder.WebHost.ConfigureKestrel(serverOptions =>
            {
                // Port 0 lets the OS pick a free port per address, so the real port is known only
                // from the server's bound addresses after start.
                serverOptions.Listen(System.Net.IPAddress.Loopback, 0);
                serverOptions.Listen(System.Net.IPAddress.IPv6Loopback, 0);
            });

            WebApplication app = builder.Build();

            app.MapGet("/firebase", async httpContext =>
            {
                // The file is re-read on every request, so edits show without a restart, and a
                // missing file throws inside this handler.
                string uploadHTML = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "firebase/index.html"));
                httpContext.Response.ContentType = "text/html";
                // The length is the UTF-8 byte count, which matches the UTF-8 encoding WriteAsync
                // uses by default; a char count would be too short for non-ASCII text.
                httpContext.Response.ContentLength = System.Text.Encoding.UTF8.GetByteCount(uploadHTML);
                await httpContext.Response.WriteAsync(uploadHTML);
            });

            app.MapGet("/firebase/bundle.js", async httpContext =>
            {
                string javaScript = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "firebase/bundle.js"));
                httpContext.Response.ContentType = "text/javascript";
                httpContext.Response.ContentLength = System.Text.Encoding.UTF8.GetByteCount(javaScript);
                await httpContext.Response.WriteAsync(javaScript);
            });

            var runAsyncTask = app.StartAsync();

            try
            {
                // Waiting synchronously here means the method returns only once the listeners are
                // bound, and a bind failure becomes the null return.
                runAsyncTask.GetAwaiter().GetResult();
            }
            catch (Exception)
            {
                return null;
            }

            if (runAsyncTask == null)
            {
                return null;
            }

            return app;
        }

        // Stop the webapp
        public static void StopLocalWebServiceAsync(WebApplication app)
        {
            QEDebug.QE.Verify(app != null);
            app.StopAsync();
        }
    }
}
