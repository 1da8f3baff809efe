using Microsoft.AspNetCore.Builder;
using QEService.Feature.Nanoleaf;
using Xunit;

namespace Cloud.Tests
{
    public class LightTests
    {
        [Fact]
        public async Task DiscoveredLightPairsTakesStateAndEffectsAndRefusesAForgottenToken()
        {
            var app = StandInServers.Light.Build(["--light-port", "0", "--light-name", "Panels Test", "--light-model", "NL42", "--light-firmware", "9.1.3"], out var light);
            await app.StartAsync();
            // The port chosen for "--light-port 0" is only known from app.Urls after StartAsync.
            int port = new Uri(app.Urls.First()).Port;
            var discovery = new NanoleafDiscovery();
            // Continuations run asynchronously, so the awaiting test does not resume on the
            // discovery's event thread. TrySetResult is used because the event can fire more than
            // once.
            var found = new TaskCompletionSource<NanoleafDeviceInfo>(TaskCreationOptions.RunContinuationsAsynchronously);
            discovery.OnDeviceFound += device => found.TrySetResult(device);
            discovery.Start();
            discovery.Rescan();
            try
            {
                var device = await found.Task.WaitAsync(TimeSpan.FromSeconds(10));
                Assert.Equal(("127.0.0.1", port, "NL42", "9.1.3"), (device.Host, device.Port, device.Model, device.FirmwareVersion));
                Assert.Equal($"http://127.0.0.1:{port}/api/v1", device.BaseUrl);

                var client = new NanoleafClient();
                Assert.False(string.IsNullOrEmpty(await client.PairAsync(device)));
                Assert.True(await client.SetOnAsync(device, true));
                Assert.True(await client.SetBrightnessAsync(device, 140));
                Assert.True(await client.GetLightingStateAsync(device, TimeSpan.FromSeconds(5)));
                // The light's own stored state is read through the instance returned by Build.
                // After a request for 140 it must hold 100.
                Assert.Equal(100, (int)light.State["brightness"]["value"]);

                var effect = new System.Text.Json.Nodes.JsonObject { ["pluginUuid"] = "u-1", ["palette"] = new System.Text.Json.Nodes.JsonArray() };
                Assert.True(await client.AddEffectAsync(device, effect, "Calm"));
                Assert.False(await client.SelectEffectAsync(device, "Missing"));
                Assert.True(await client.SelectEffectAsync(device, "Calm"));
                Assert.Equal(["Calm"], await client.GetEffectsListAsync(device));
                Assert.Equal("plugin", (string)(await client.RequestEffectAsync(device, "Calm"))["animType"]);

                Assert.True(await client.UnpairAsync(device));
                // After unpairing, the light refuses the old token. The state read then yields
                // null instead of a result, and the client marks the token invalid.
                Assert.Null(await client.GetLightingStateAsync(device, TimeSpan.FromSeconds(5)));
                Assert.False(device.AuthTokenValid);
            }
            finally
            {
                discovery.Stop();
                await app.StopAsync();
            }
        }

        [Fact]
        public async Task StartedDiscoveryAsksForLightsWithoutARescan()
        {
            var app = StandInServers.Light.Build(["--light-port", "0", "--light-name", "Panels Start"], out _);
            await app.StartAsync();
            var discovery = new NanoleafDiscovery();
            var found = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            // Only the light started here counts, matched by its name followed by a dot, so other
            // lights answering the scan cannot complete the test.
            discovery.OnDeviceFound += device => { if (device.Name.StartsWith("Panels Start.")) found.TrySetResult(); };
            discovery.Start();
            try
            {
                await found.Task.WaitAsync(TimeSpan.FromSeconds(10));
            }
            finally
            {
                discovery.Stop();
                await app.StopAsync();
            }
        }
    }
}
