using System.Runtime.InteropServices;
using QECommon;
using Xunit;

namespace QECommon.Tests;

/// <summary>
/// A property of the service carried to a client over the IPC stand-in, on the message ids that the
/// debug table of the IPC messages names for it.
/// </summary>
public class PropsTransferTests
{
    private const string CHANNEL = "QE_PROPS_TEST";

    private static ushort IdOf(string name)
    {
        for (uint id = 0; id <= ushort.MaxValue; id++)
        {
            if (IPCMSGDebugInfo.RetrieveIDName(id) == name)
            {
                return (ushort)id;
            }
        }
        throw new Xunit.Sdk.XunitException($"{name} is not in the debug table");
    }

    private sealed class RawNotify : IIPCClient
    {
        public readonly System.Collections.Concurrent.BlockingCollection<(ushort Id, byte Value)> Values = new();

        public void OnMessage(nint msgBuf)
        {
            // IPC_MSG: uint MsgID, uint Length, then the value
            Values.Add(((ushort)Marshal.ReadInt32(msgBuf), Marshal.ReadByte(msgBuf + 8)));
        }
    }

    [Fact]
    public void ServiceValueReachesClientOnTheNamedMessageIds()
    {
        ushort subscribeId = IdOf("AlwaysShowLightingCardProp.SubscribeMsgID");
        ushort notifyId = IdOf("AlwaysShowLightingCardProp.NotifyMsgID");

        var service = new QEIPC.Service();
        ushort port = 0;
        Assert.True(service.Create(ref port));
        var serviceIPC = new ServiceIPC();
        Assert.True(serviceIPC.Start(service, CHANNEL));

        var set = new System.Collections.Concurrent.BlockingCollection<byte>();
        var prop = new AlwaysShowLightingCardProp.Service();
        prop.Register(serviceIPC, null, (in byte v) => set.Add(v), 7);

        var client = new QEIPC.Client();
        Assert.True(client.Create(port, "props-test", "test"));
        var clientIPC = new ClientIPC();
        Assert.True(clientIPC.Start(client, CHANNEL));
        try
        {
            // a raw client: subscribe by the id of the table, the notifications come on its notify id
            var raw = new RawNotify();
            clientIPC.Register(notifyId, raw);
            Assert.True(clientIPC.SendMessage(new QEIPC.IPC_MSG(subscribeId)));
            Assert.True(raw.Values.TryTake(out var first, 5000));
            Assert.Equal((notifyId, (byte)7), first);

            prop.Notify(1);
            Assert.True(raw.Values.TryTake(out var next, 5000));
            Assert.Equal((notifyId, (byte)1), next);
            clientIPC.Unregister(notifyId);

            // the property's own client sets the value; the service hears it
            var propClient = new AlwaysShowLightingCardProp.Client();
            propClient.Set(clientIPC, 2);
            Assert.True(set.TryTake(out var value, 5000));
            Assert.Equal(2, value);
        }
        finally
        {
            clientIPC.Stop();
            client.Destroy();
            prop.Unregister(serviceIPC);
            serviceIPC.Stop();
            service.Destroy();
        }
    }
}
