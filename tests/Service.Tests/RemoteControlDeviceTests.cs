/*
 * Tests the phone's side of the remote-control link. The main test subscribes on the
 * QE_RC_CONNECTION channel until the QR-code property carries a host address, then connects a TCP
 * socket to that port and pairs. It then adds device list lines so that a product comes online.
 * After that it trades lines with the service, each a numeric type, a space, and JSON whose
 * "content" holds the payload. The uid from the online message is checked through the info reply,
 * the mute in both directions and the offline message.
 */
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Nodes;
using QECommon;
using Xunit;

namespace Service.Tests;

/// <summary>
/// The phone paired through the QuantumRC stand-in (its lines: README, remote control) while a Q850 comes online:
/// it hears the product's DEVICE_ONLINE, asks GET_DEVICE_INFO and gets the answer, mutes the microphone with
/// SET_DEVICE_INFO (read back on the product's channel), is told by SET_DEVICE_INFO of the unmute made on that
/// channel, and hears DEVICE_OFFLINE when the product leaves.
/// </summary>
[Collection("Service")]
public sealed class RemoteControlDeviceTests(ServiceFixture service) : IPropListened<RCQRCodeInfoProp, STRING>
{
    /// <summary>
    /// Message types, written as the first word of each line on the phone socket; NextMessage
    /// matches lines by these numbers.
    /// </summary>
    private const int DEVICE_ONLINE = 0, DEVICE_OFFLINE = 1, SET_DEVICE_INFO = 2, SET_DEVICE_INFO_RESP = 3,
        GET_DEVICE_INFO = 4, GET_DEVICE_INFO_RESP = 5;

    /// <summary>
    /// Device list lines for one product; the fourth space-separated word of each, such as
    /// "/dev/hid-rc850" or "rc850-game", is what RemoveDevice is later given.
    /// </summary>
    private static readonly string[] Q850 =
    [
        "hid 0x0ECB 0x219A /dev/hid-rc850 usagepage=0xFF12 usage=1 serial=SNRC850 v3.63=01 v3.53=01 v3.3072=01",
        "render 0x0ECB 0x219A rc850-game interface=0",
        "render 0x0ECB 0x219A rc850-chat interface=2",
        "capture 0x0ECB 0x219A rc850-mic interface=2",
    ];

    /// <summary>
    /// Written by OnChanged and polled by the WaitFor lambda; volatile keeps each poll reading the
    /// latest value.
    /// </summary>
    private volatile string? m_QRCode;

    void IPropListened<RCQRCodeInfoProp, STRING>.OnChanged(in STRING value) => m_QRCode = value.Name;

    /// <summary>The content of the next message of the type that the service sends to the phone.</summary>
    private static JsonNode NextMessage(StreamReader reader, int type)
    {
        // The trailing space means type 2 matches "2 {...}" but never a line whose first word is
        // longer and starts with 2.
        string head = type + " ";
        try
        {
            // Lines of other types are read and dropped, so the test must ask for messages in the
            // order they arrive; null means the stream closed.
            for (string? line; (line = reader.ReadLine()) != null;)
            {
                if (line.StartsWith(head))
                {
                    return JsonNode.Parse(line[head.Length..])!["content"]!;
                }
            }
        }
        catch (IOException)
        {
            // the read timed out
        }
        // Reached when the stream ends, or when the 15 s ReceiveTimeout makes ReadLine throw.
        throw new Xunit.Sdk.XunitException($"the phone never heard message {type}");
    }

    [Fact]
    public void DeviceInfoForThePhoneTakesTheSignalStrength()
    {
        var device = new QEService.Feature.RCDevice(9, null);
        device.DeviceInformation.SignalStrength = new QEService.Feature.RCDevice.DeviceInfo.IntValue(null) { Value = 3 };
        // content is read only after Invalidate(device), so the test checks that this call carries
        // SignalStrength 3 into signal_strength.
        device.DeviceInfoJson.Invalidate(device);
        Assert.Equal(3, device.DeviceInfoJson.content.signal_strength);
    }

    [Fact]
    public void PhoneSeesTheProductReadsItAndMutesItsMicrophone()
    {
        var client = service.Connect();
        var rc = new ClientIPC();
        Assert.True(rc.Start(client, "QE_RC_CONNECTION"));
        var qrCode = new RCQRCodeInfoProp.Client();
        try
        {
            Assert.True(qrCode.Subscribe(rc, this));
            RC_QR_CODE_INFO code = default;
            // code is assigned inside the lambda, so once the address is non-empty, its Port is
            // ready for the socket below.
            Assert.True(ServiceFixture.WaitFor(() => m_QRCode != null
                && !string.IsNullOrEmpty((code = JsonSerializer.Deserialize<RC_QR_CODE_INFO>(m_QRCode)).HostInfo.IPAddress)));

            using var phone = new TcpClient("127.0.0.1", code.HostInfo.Port);
            // Without this timeout, a missing message would block ReadLine forever instead of
            // failing the test.
            phone.ReceiveTimeout = 15000;
            var reader = new StreamReader(phone.GetStream());
            var writer = new StreamWriter(phone.GetStream()) { AutoFlush = true };
            var pairInfo = new RC_CONNECTION_INFO
            {
                ClientHostInfo = new RC_HOST_INFO { Uid = 8, Name = "Phone", Uuid = "phone-rc", IPAddress = "127.0.0.1" },
                Token = 5151
            };
            writer.WriteLine("PAIR " + JsonSerializer.Serialize(pairInfo));
            Assert.StartsWith("PAIRED ", reader.ReadLine());

            foreach (var line in Q850)
            {
                service.AddDevice(line);
            }
            using var products = new ProductClient(service);
            // The returned id is later used to open the product's own channel.
            string id = products.WaitOnline("Q850");

            JsonNode online = NextMessage(reader, DEVICE_ONLINE);
            long uid = online["uid"]!.GetValue<long>();
            Assert.Equal("SNRC850", online["uuid"]?.GetValue<string>());

            writer.WriteLine($"{GET_DEVICE_INFO} " + JsonSerializer.Serialize(new
            {
                msg_id = "get-1",
                content = new { uid, feature_list = new[] { "uuid", "microphone/status" } }
            }));
            JsonNode info = NextMessage(reader, GET_DEVICE_INFO_RESP);
            Assert.Equal(uid, info["uid"]!.GetValue<long>());
            Assert.Equal("SNRC850", info["uuid"]?.GetValue<string>());
            // Phone status 1 means unmuted; the mute property reads Info 0 for that state, so the
            // two scales run opposite.
            Assert.Equal(1, info["microphone"]?["status"]?["status"]?.GetValue<int>());

            var mute = new HIDV3MicMuteProp.Client();
            HIDV3_STATE state = default;
            ClientIPC channel = products.Open(id);
            Assert.True(mute.GetSync(channel, ref state, 2000) && state.Info == 0);
            // status 0: the microphone off (muted)
            writer.WriteLine($"{SET_DEVICE_INFO} " + JsonSerializer.Serialize(new
            {
                content = new { uid, microphone = new { status = new { status = 0 } } }
            }));
            Assert.Equal(uid, NextMessage(reader, SET_DEVICE_INFO_RESP)["uid"]!.GetValue<long>());
            // Polled because the phone's status 0 reaches the product later, as Info 1.
            Assert.True(ServiceFixture.WaitFor(() => mute.GetSync(channel, ref state, 500) && state.Info == 1), "the mute did not reach the product");
            // and the other way: unmuted on the product's channel, the phone is told
            mute.Set(channel, new HIDV3_STATE(false));
            // The service's notice reuses type SET_DEVICE_INFO, and the phone reads status 1 for
            // the unmute.
            JsonNode told = NextMessage(reader, SET_DEVICE_INFO);
            Assert.Equal((uid, 1), (told["uid"]!.GetValue<long>(), told["microphone"]?["status"]?["status"]?.GetValue<int>()));

            foreach (var line in Q850)
            {
                // Removing by each line's fourth word deletes all four lines, so the whole product
                // leaves.
                service.RemoveDevice(line.Split(' ')[3]);
            }
            Assert.Equal(uid, NextMessage(reader, DEVICE_OFFLINE)["uid"]!.GetValue<long>());
        }
        finally
        {
            // Runs even after a failed assertion: unsubscribe, stop the channel, then destroy the
            // client it was started on.
            qrCode.Unsubscribe(rc);
            rc.Stop();
            client.Destroy();
        }
    }
}
