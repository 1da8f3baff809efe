/*
 * Drives a networked light, served by StandInServers.Light, end to end through the running
 * service. The app-side setting turns lighting on. The product-management client then rescans
 * until the light with a random name appears. Connecting must be acknowledged OK and leave the
 * light holding a pairing token. Brightness and a preset switch, set through the product's own IPC
 * channel, must then show up in the light's state. Finally the test disconnects, writes an older
 * host and token into the stored product profile, and expects a second connect to succeed again.
 */
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Builder;
using QECommon;
using QECommon.GameCentricLighting;
using PRODUCT_INFO = QECommon.GameCentricLighting.PRODUCT_INFO;
using ProductManagement = QECommon.GameCentricLighting.ProductManagement;
using QECommon.Nanoleaf;
using Xunit;

namespace Cloud.Tests
{
    /// <summary>A networked light found, paired and driven by the running service's lighting job, as the app's lighting card does it.</summary>
    [Collection("cloud")]
    public class LightingServiceTests(CloudServerFixture server) : IPropListListened<NanoleafScenePresetListProp, NANOLEAF_PRESET>
    {
        /// <summary>
        /// Written by the preset-list subscription's callback and read by the test thread's waits,
        /// hence volatile; it is null until the first list arrives.
        /// </summary>
        private volatile NANOLEAF_PRESET[] m_Presets;

        public void OnChanged(in NANOLEAF_PRESET[] value) => m_Presets = value;

        [Fact]
        public async Task LightIsDiscoveredPairedAndTakesBrightnessAndPresetFromTheService()
        {
            // The random suffix is cut to 16 characters ("Panels " plus nine hex digits), so this
            // light can be told apart from any other light that discovery finds.
            string name = $"Panels {Guid.NewGuid():N}"[..16];
            // Port 0 lets the light listen on a free port; its real address is read back later
            // from app.Urls when the stored profile is written.
            var app = StandInServers.Light.Build(["--light-port", "0", "--light-name", name, "--light-model", "NL42", "--light-firmware", "9.1.3"], out var light);
            await app.StartAsync();
            // Callbacks can arrive on other threads, so each recorded event kind goes into its own
            // concurrent queue that the test thread polls.
            var discovered = new ConcurrentQueue<PRODUCT_INFO>();
            var acks = new ConcurrentQueue<MANAGED_COMMAND_ACK<PRODUCT_INFO>>();
            var disconnected = new ConcurrentQueue<MANAGED_COMMAND_ACK<PRODUCT_INFO>>();
            // Only discovery and the two kinds of acknowledgement are recorded; every other
            // callback is an empty lambda.
            var callbacks = new ProductManagement.LIGHTING_PRODUCT_CLIENT_CALLBACKS
            {
                OnProductOnline = (in PRODUCT_INFO _) => { },
                OnProductOffline = (in PRODUCT_INFO _) => { },
                OnProductDiscovered = (in PRODUCT_INFO product) => discovered.Enqueue(product),
                OnProductReady = (in PRODUCT_INFO _) => { },
                OnProductNotReady = (in PRODUCT_INFO _) => { },
                OnProductList = (in PRODUCT_INFO[] _) => { },
                OnAddConnectedDevice = (in PRODUCT_INFO _) => { },
                OnDeleteConnectedDevice = (in PRODUCT_INFO _) => { },
                OnConnectDeviceAck = (in MANAGED_COMMAND_ACK<PRODUCT_INFO> ack) => acks.Enqueue(ack),
                OnDisconnectDeviceAck = (in MANAGED_COMMAND_ACK<PRODUCT_INFO> ack) => disconnected.Enqueue(ack),
            };
            var client = new QEIPC.Client();
            Assert.True(client.Create(server.ServicePort(), "light-test", "test"));
            var appIPC = new ClientIPC();
            var lighting = new ProductManagement.Client(callbacks);
            var productIPC = new ClientIPC();
            var presets = new NanoleafScenePresetListProp.Client();
            try
            {
                // the app's setting that shows the lighting card starts the service's lighting job
                Assert.True(appIPC.Start(client, "QE_SERVICE_APP"));
                new AlwaysShowLightingCardProp.Client().Set(appIPC, 1);
                Assert.True(lighting.Start(client));
                // Up to ten rescans, each followed by a wait of up to 2000 ms, so about 20 s in
                // all. The loop ends as soon as the named light is seen; if it never appears,
                // First below throws and the test fails.
                for (int i = 0; i < 10 && !discovered.Any(p => p.Name == name); i++)
                {
                    lighting.RescanLigtingDevice();
                    CloudServerFixture.WaitFor(() => discovered.Any(p => p.Name == name), 2000);
                }
                PRODUCT_INFO product = discovered.First(p => p.Name == name);

                lighting.ConnectDevice(product);
                Assert.True(CloudServerFixture.WaitFor(() => !acks.IsEmpty));
                // Single requires exactly one acknowledgement so far, and it must carry the OK
                // code; the light must also have handed out at least one token, showing the
                // connect really paired.
                Assert.Equal((int)MANAGED_COMMAND_ACK_CODE.OK, acks.Single().ErrorCode);
                Assert.NotEmpty(light.Tokens);

                // The product's ID is used as the name of the IPC channel that carries its
                // per-product properties.
                Assert.True(productIPC.Start(client, product.ID));
                new NanoleafLightingBrightnessProp.Client().Set(productIPC, 40);
                // The light keeps its state as JSON, so the 40 set on the channel must appear as
                // brightness.value.
                Assert.True(CloudServerFixture.WaitFor(() => (int)light.State["brightness"]["value"] == 40));

                Assert.True(presets.Subscribe(productIPC, this));
                // At least two presets are required; the last one in the list is taken as the
                // switch target.
                Assert.True(CloudServerFixture.WaitFor(() => m_Presets is { Length: > 1 }));
                var preset = m_Presets[^1];
                // the product shows its current preset once ready; another one is shown when switched to
                Assert.True(CloudServerFixture.WaitFor(() => light.Displayed != null));
                // Cleared so the next wait succeeds only on a display caused by the switch, not on
                // the one shown when the product became ready.
                light.Displayed = null;
                new NanoleafSwitchPresetProp.Client().Set(productIPC, new STRING(preset.ID));
                Assert.True(CloudServerFixture.WaitFor(() => light.Displayed != null));
                Assert.NotEmpty(light.Displayed["palette"].AsArray());

                // disconnected, and its profile still names the light's host (as a pairing that ended late leaves it): a connect pairs again
                lighting.DisconnectDevice(product);
                Assert.True(CloudServerFixture.WaitFor(() => !disconnected.IsEmpty));
                // Opens the product's stored profile file directly and writes API info with the
                // light's real host and port but the token "earlier". It then stops the profile
                // and unregisters, so the next connect starts from that profile.
                var stored = new QEService.DeviceProfile();
                var apiInfo = new NanoleafAPIInfoProf();
                apiInfo.Register(stored, new NANOLEAF_DEVICE_API_INFO());
                Assert.True(stored.Start(Path.Combine(CloudServerFixture.ServiceDataFolder, "GameCentricLighting", product.ID, "product.json")));
                apiInfo.Set(new NANOLEAF_DEVICE_API_INFO { Host = "127.0.0.1", Port = new Uri(app.Urls.First()).Port, AuthToken = "earlier" });
                stored.Stop();
                apiInfo.Unregister();
                lighting.ConnectDevice(product);
                // A count of 2 means the first connect's acknowledgement plus this one; the newer
                // one must be OK.
                Assert.True(CloudServerFixture.WaitFor(() => acks.Count == 2));
                Assert.Equal((int)MANAGED_COMMAND_ACK_CODE.OK, acks.Last().ErrorCode);
            }
            finally
            {
                // Teardown runs in reverse order of setup: subscription, product channel, lighting
                // client, app channel, IPC client, then the light's web app.
                presets.Unsubscribe(productIPC);
                productIPC.Stop();
                lighting.Stop();
                appIPC.Stop();
                client.Destroy();
                await app.StopAsync();
            }
        }
    }
}
