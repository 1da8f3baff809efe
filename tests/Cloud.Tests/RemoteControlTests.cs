/*
 * Plays the phone against the service's remote control over a line-based TCP exchange. The test
 * subscribes to the QR code, status and connection properties on the remote control channel, reads
 * the host's port from the QR code JSON, and sends a PAIR line with a token. A first phone pairs,
 * is checked against both the PAIRED reply and the published connection, then closes, leaving the
 * status OFFLINE. A second phone pairs, and the disconnect command returns the status to IDLE,
 * clears the token and ends the socket.
 */
using System.Net.Sockets;
using System.Text.Json;
using QECommon;
using Xunit;

namespace Cloud.Tests
{
    /// <summary>The phone's part against the running service's remote control, through the QuantumRC stand-in's lines.</summary>
    [Collection("cloud")]
    public class RemoteControlTests(CloudServerFixture server) : IPropListened<RCQRCodeInfoProp, STRING>,
        IPropListened<RCStatusProp, REMOTE_CONTROL_STATUS>, IPropListened<RCConnectionInfoProp, RC_CONNECTION_INFO>
    {
        private volatile string m_QRCode;
        private RemoteControlStatus m_Status = (RemoteControlStatus)0xFF;
        private RC_CONNECTION_INFO m_Connection;

        public void OnChanged(in STRING value) => m_QRCode = value.Name;

        public void OnChanged(in REMOTE_CONTROL_STATUS value) => m_Status = value.Value;

        public void OnChanged(in RC_CONNECTION_INFO value) => m_Connection = value;

        /// <summary>
        /// Connects to the port, sends one line made of "PAIR " and the JSON-serialized pairing
        /// info, and returns the writer; the reader shares the same network stream. Disposing the
        /// returned writer disposes that stream, which is how each using block makes the phone go
        /// away.
        /// </summary>
        private static StreamWriter Pair(int port, long token, out StreamReader reader)
        {
            var phone = new TcpClient("127.0.0.1", port);
            reader = new StreamReader(phone.GetStream());
            // AutoFlush sends each WriteLine at once, so the service gets the PAIR line without an
            // explicit flush.
            var writer = new StreamWriter(phone.GetStream()) { AutoFlush = true };
            var pairInfo = new RC_CONNECTION_INFO
            {
                ClientHostInfo = new RC_HOST_INFO { Uid = 7, Name = "Phone", Uuid = "phone-1", IPAddress = "127.0.0.1" },
                Token = token
            };
            writer.WriteLine("PAIR " + JsonSerializer.Serialize(pairInfo));
            return writer;
        }

        [Fact]
        public void PhonePairsFromTheQRCodeGoesOfflineAndIsUnpaired()
        {
            var client = new QEIPC.Client();
            Assert.True(client.Create(server.ServicePort(), "rc-test", "test"));
            var ipc = new ClientIPC();
            Assert.True(ipc.Start(client, "QE_RC_CONNECTION"));
            var qrCode = new RCQRCodeInfoProp.Client();
            var status = new RCStatusProp.Client();
            var connection = new RCConnectionInfoProp.Client();
            try
            {
                Assert.True(qrCode.Subscribe(ipc, this) && status.Subscribe(ipc, this) && connection.Subscribe(ipc, this));
                RC_QR_CODE_INFO code = default;
                // Waits until a QR code has arrived whose host info holds an IP address; the
                // deserialized code is kept for its port.
                Assert.True(CloudServerFixture.WaitFor(() => m_QRCode != null
                    && !string.IsNullOrEmpty((code = JsonSerializer.Deserialize<RC_QR_CODE_INFO>(m_QRCode)).HostInfo.IPAddress)));

                using (Pair(code.HostInfo.Port, 4242, out var reader))
                {
                    string answer = reader.ReadLine();
                    Assert.StartsWith("PAIRED ", answer);
                    // The reply is "PAIRED " followed by JSON. Slicing off the prefix leaves the
                    // body, which must echo the token and the phone's name and carry a device_list
                    // array.
                    var response = JsonDocument.Parse(answer["PAIRED ".Length..]).RootElement;
                    Assert.Equal(4242, response.GetProperty("token").GetInt64());
                    Assert.Equal("Phone", response.GetProperty("client_host_info").GetProperty("Name").GetString());
                    Assert.Equal(JsonValueKind.Array, response.GetProperty("device_list").ValueKind);
                    Assert.True(CloudServerFixture.WaitFor(() => m_Status == RemoteControlStatus.PAIRED));
                    // The published connection must match what the phone sent: token 4242 and uuid
                    // phone-1.
                    Assert.Equal((4242L, "phone-1"), (m_Connection.Token, m_Connection.ClientHostInfo.Uuid));
                }
                // the phone went away: still paired, offline
                Assert.True(CloudServerFixture.WaitFor(() => m_Status == RemoteControlStatus.OFFLINE));

                // A new token after the phone went offline must still be accepted and pair again.
                using (Pair(code.HostInfo.Port, 4343, out var reader))
                {
                    Assert.StartsWith("PAIRED ", reader.ReadLine());
                    Assert.True(CloudServerFixture.WaitFor(() => m_Status == RemoteControlStatus.PAIRED));
                    new RCDisconnectProp.Client().Execute(ipc);
                    // After the disconnect command, the status goes back to IDLE and the published
                    // connection's token is reset to 0.
                    Assert.True(CloudServerFixture.WaitFor(() => m_Status == RemoteControlStatus.IDLE && m_Connection.Token == 0));
                    // ReadLine returns null at the end of the stream, showing the service closed
                    // the connection.
                    Assert.Null(reader.ReadLine());
                }
            }
            finally
            {
                // Unsubscribed in the reverse order of subscribing, before the channel and client
                // are stopped.
                connection.Unsubscribe(ipc);
                status.Unsubscribe(ipc);
                qrCode.Unsubscribe(ipc);
                ipc.Stop();
                client.Destroy();
            }
        }
    }
}
