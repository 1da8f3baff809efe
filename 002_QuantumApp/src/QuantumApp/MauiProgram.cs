/*
 * Builds the MAUI app with App as its application and calls the UseHMComponents extension with
 * this assembly.
 */
using ELBELIA.Components.Maui;
using Microsoft.Maui.Hosting;

namespace QuantumApp
{
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder();
            builder.UseMauiApp<App>()
                   .UseHMComponents(typeof(MauiProgram).Assembly);
            return builder.Build();
        }
    }
}
