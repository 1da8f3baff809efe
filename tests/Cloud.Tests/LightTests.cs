using Microsoft.AspNetCore.Builder;
using QEService.Feature.Nanoleaf;
using Xunit;

namespace Cloud.Tests
{
    public class LightTests
    {
        [Fact]
        public async Task DiscoveryFindsTheLightOnThisMachineWithItsPortModelAndFirmware()
        {
            var app = StandInServers.Light.Build(["--light-port", "0", "--light-name", "Panels Test", "--light-model", "NL42", "--light-firmware", "9.1.3"], out _);
            await app.StartAsync();
            int port = new Uri(app.Urls.First()).Port;
            var discovery = new NanoleafDiscovery();
            var found = new TaskCompletionSource<NanoleafDeviceInfo>(TaskCreationOptions.RunContinuationsAsynchronously);
            discovery.OnDeviceFound += device => found.TrySetResult(device);
            discovery.Start();
            discovery.Rescan();
            try
            {
                var device = await found.Task.WaitAsync(TimeSpan.FromSeconds(10));
                Assert.Equal(("127.0.0.1", port, "NL42", "9.1.3"), (device.Host, device.Port, device.Model, device.FirmwareVersion));
                Assert.Equal($"http://127.0.0.1:{port}/api/v1", device.BaseUrl);
            }
            finally
            {
                discovery.Stop();
                await app.StopAsync();
            }
        }
    }
}
