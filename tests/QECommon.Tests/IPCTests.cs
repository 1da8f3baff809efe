/*
 * Tests property classes that carry values between a service and its clients over QEIPC on a local
 * port. ServiceSide registers the properties before starting the channel, and ClientSide connects
 * to the port the service got. Listeners and BlockingQueue hand values from the IPC threads to the
 * test thread with a timeout. The tests cover set, get, subscribe and notify, an asynchronous
 * processor, timeouts, a restarted service, and the port shared through QEConfig.
 */
using QECommon.FOTA;
using Xunit;

namespace QECommon.Tests
{
    /// <summary>
    /// The service and a client talk through the IPC stand-in on 127.0.0.1, through the property classes.
    /// </summary>
    public class IPCTests
    {
        /// <summary>
        /// Both sides start their channel under this name; a client on another name would reach no
        /// property of the service.
        /// </summary>
        private const string CHANNEL = "QE_FOTA_PROCESS";

        private sealed class ServiceSide : IDisposable
        {
            public readonly QEIPC.Service Service = new QEIPC.Service();
            public readonly ServiceIPC IPC = new ServiceIPC();
            /// <summary>
            /// Passed by ref to Create: 0 lets Create choose the port and write it back, while a
            /// nonzero value asks for that port again, which the restart test relies on.
            /// </summary>
            public ushort Port;

            public ServiceSide(Action<ServiceIPC> register, ushort port = 0)
            {
                register(IPC);   // the properties answer from the first message on
                Port = port;
                Assert.True(Service.Create(ref Port));
                Assert.NotEqual(0, Port);
                Assert.True(IPC.Start(Service, CHANNEL));
            }

            public void Dispose()
            {
                // The channel is stopped before the service it runs on is destroyed, the reverse
                // of the order they were started.
                IPC.Stop();
                Service.Destroy();
            }
        }

        private sealed class ClientSide : IDisposable
        {
            public readonly QEIPC.Client Client = new QEIPC.Client();
            public readonly ClientIPC IPC = new ClientIPC();

            public ClientSide(ushort port)
            {
                // The client connects to the port the service reported.
                Assert.True(Client.Create(port, "test-client", "IPCTests"));
                Assert.True(IPC.Start(Client, CHANNEL));
            }

            public void Dispose()
            {
                IPC.Stop();
                Client.Destroy();
            }
        }

        private sealed class PairedListener : IPropListened<PairedInfoNotifyProp, PAIRED_IDENTIFY_INFO>
        {
            public readonly List<PAIRED_IDENTIFY_INFO> Values = new List<PAIRED_IDENTIFY_INFO>();
            public readonly SemaphoreSlim Changed = new SemaphoreSlim(0);

            public void OnChanged(in PAIRED_IDENTIFY_INFO value)
            {
                // OnChanged is called from the IPC side, so adding to the list is locked; the
                // semaphore then counts one release per value, letting the test wait for each
                // notification in turn.
                lock (Values) Values.Add(value);
                Changed.Release();
            }
        }

        [Fact]
        public void ClientSetsStatusAndGetsStartInfoThroughTheService()
        {
            var statusService = new FOTAProcessorStatusInfoProp.Service();
            var startService = new FOTAProcessorStartInfoProp.Service();
            var received = new BlockingQueue<FOTA_PROCESSOR_STATUS_INFO>();
            // Bind comes before the service starts, so a status set by a client always has a sink
            // when it arrives.
            statusService.Bind(received.Add);
            using var service = new ServiceSide(ipc => { statusService.Register(ipc); startService.Register(ipc); });
            var start = new FOTA_PROCESSOR_START_INFO { eChipGroupType = ChipGroupType.CHIP_EARBUDS };
            start.ProductInfo.DeviceID = "device-start";
            // The start info is set on the service before any client connects, so the client later
            // reads this value rather than a default.
            startService.Notify(start);

            using var client = new ClientSide(service.Port);
            var statusClient = new FOTAProcessorStatusInfoProp.Client();
            var startClient = new FOTAProcessorStartInfoProp.Client();
            var status = NewStatus("device-7", ChipGroupType.CHIP_HEADSET);
            // Set sends the status to the service, where the bound handler queues it; the client
            // also keeps the value it set, which Get returns afterwards.
            statusClient.Set(client.IPC, status);

            AssertSame(status, received.Take());
            AssertSame(status, statusClient.Get());
            var read = new FOTA_PROCESSOR_START_INFO();
            // Get fills the struct by ref and returns whether an answer came.
            Assert.True(startClient.Get(client.IPC, ref read));
            Assert.Equal(ChipGroupType.CHIP_EARBUDS, read.eChipGroupType);
            Assert.Equal("device-start", read.ProductInfo.DeviceID);

            // Teardown undoes registration in reverse order: client, then each service property,
            // then the bound handler.
            statusClient.Unregister();
            startService.Unregister(service.IPC);
            statusService.Unregister(service.IPC);
            statusService.Unbind();
        }

        [Fact]
        public void NotifyReachesOnlySubscribedClients()
        {
            var prop = new PairedInfoNotifyProp.Service();
            using var service = new ServiceSide(ipc => prop.Register(ipc));
            using var client = new ClientSide(service.Port);
            var subscribed = new PairedInfoNotifyProp.Client();
            var listener = new PairedListener();

            Assert.True(subscribed.Subscribe(client.IPC, listener));
            Assert.True(listener.Changed.Wait(5000));   // the current value answers the subscription
            var value = new PAIRED_IDENTIFY_INFO { DongleDeviceID = "dongle-1", HeadsetDeviceID = "headset-1" };
            prop.Notify(value);
            // This second wait is for the notification of the new value, since the first was used
            // up by the subscription answer.
            Assert.True(listener.Changed.Wait(5000));
            Assert.Equal(value, listener.Values[^1]);
            // Get on the subscribed client returns the last value delivered to it.
            Assert.Equal(value, subscribed.Get());

            subscribed.Unsubscribe(client.IPC);
            var read = new PAIRED_IDENTIFY_INFO();
            Assert.True(subscribed.GetSync(client.IPC, ref read, 5000));   // the channel still answers
            prop.Notify(new PAIRED_IDENTIFY_INFO { DongleDeviceID = "dongle-2", HeadsetDeviceID = "headset-2" });
            // After unsubscribing, no notification may arrive within 300 ms; the answered GetSync
            // before it shows that this silence comes from the unsubscribe and not from a dead
            // channel.
            Assert.False(listener.Changed.Wait(300));
            prop.Unregister(service.IPC);
        }

        private sealed class ByteListener : IPropListened<AutoPowerOffProp, byte>
        {
            public readonly BlockingQueue<byte> Values = new BlockingQueue<byte>();

            public void OnChanged(in byte value) => Values.Add(value);
        }

        [Fact]
        public void ValueSetByOneClientReachesTheOtherSubscribedClient()
        {
            var prop = new AutoPowerOffProp.Service();
            using var service = new ServiceSide(ipc => prop.Register(ipc));
            using var setter = new ClientSide(service.Port);
            // Two clients on the same service: one only sets, the other only subscribes.
            using var other = new ClientSide(service.Port);
            var setterProp = new AutoPowerOffProp.Client();
            var subscribed = new AutoPowerOffProp.Client();
            var listener = new ByteListener();

            Assert.True(subscribed.Subscribe(other.IPC, listener));
            Assert.Equal(0, listener.Values.Take());   // the current value answers the subscription
            byte read = 0;
            // The successful round trip shows the setter's channel answers before the Set is sent.
            Assert.True(setterProp.GetSync(setter.IPC, ref read, 5000));
            setterProp.Set(setter.IPC, 30);

            // The value set by one client reaches the other client's listener through the service.
            Assert.Equal(30, listener.Values.Take());
            Assert.Equal(30, subscribed.Get());
            subscribed.Unsubscribe(other.IPC);
            prop.Unregister(service.IPC);
        }

        [Fact]
        public void AsyncChannelAnswersOnItsProcessorOnceItRuns()
        {
            // AsyncServiceIPC is given the processor, so requests are handled only when the
            // processor runs.
            var processor = new MessageProcessor();
            var prop = new PairedInfoNotifyProp.Service();
            var value = new PAIRED_IDENTIFY_INFO { DongleDeviceID = "dongle-a", HeadsetDeviceID = "headset-a" };
            var service = new QEIPC.Service();
            var ipc = new AsyncServiceIPC(processor);
            prop.Register(ipc);
            // The property is registered and notified before the channel starts, so the value is
            // in place before any request can arrive.
            prop.Notify(value);
            ushort port = 0;
            Assert.True(service.Create(ref port));
            Assert.True(ipc.Start(service, CHANNEL));
            using var client = new ClientSide(port);
            var reader = new PairedInfoNotifyProp.Client();
            var read = new PAIRED_IDENTIFY_INFO();

            Assert.False(reader.GetSync(client.IPC, ref read, 300));   // queued until the processor starts
            Assert.True(processor.Start());
            // Once the processor is started, the request gets its answer, with the value notified
            // before start.
            Assert.True(reader.GetSync(client.IPC, ref read, 5000));
            Assert.Equal(value, read);

            // Shutdown goes processor, property, channel, service; the client, declared with
            // using, is disposed after all of them when the method returns.
            processor.Stop();
            prop.Unregister(ipc);
            ipc.Stop();
            service.Destroy();
        }

        [Fact]
        public void SyncRequestWithoutAnswerTimesOut()
        {
            // The service registers no properties, so nothing on it answers the start info
            // request.
            using var service = new ServiceSide(ipc => { });
            using var client = new ClientSide(service.Port);
            var startClient = new FOTAProcessorStartInfoProp.Client();
            var read = new FOTA_PROCESSOR_START_INFO();
            // GetByTimeout returns false once the 300 ms pass without an answer.
            Assert.False(startClient.GetByTimeout(client.IPC, ref read, 300));
        }

        [Fact]
        public void StatusIsSentAgainToARestartedService()
        {
            // Not declared with using, because this service is disposed by hand partway through to
            // simulate a restart.
            var first = new ServiceSide(ipc => { });
            ushort port = first.Port;
            using var client = new ClientSide(port);
            var statusClient = new FOTAProcessorStatusInfoProp.Client();
            var status = NewStatus("device-3", ChipGroupType.CHIP_DONGLE);
            // The status is set while the first service runs; that service has no status property,
            // so the value has nowhere to go yet.
            statusClient.Set(client.IPC, status);
            first.Dispose();

            var statusService = new FOTAProcessorStatusInfoProp.Service();
            var received = new BlockingQueue<FOTA_PROCESSOR_STATUS_INFO>();
            statusService.Bind(received.Add);
            // The second service is created on the port of the first, so the client that is still
            // connected reaches it without being told a new port.
            using var second = new ServiceSide(ipc => statusService.Register(ipc), port);
            Assert.Equal(port, second.Port);

            // The test expects the client to send its last status again once the restarted service
            // is up, without another Set.
            AssertSame(status, received.Take());
            statusClient.Unregister();
            statusService.Unregister(second.IPC);
            statusService.Unbind();
        }

        private sealed class PortListener : IConfigListener
        {
            public readonly BlockingQueue<ushort> Ports = new BlockingQueue<ushort>();

            public void OnIPCPortChanged(ushort ipcPort) => Ports.Add(ipcPort);
        }

        [Fact]
        public void ClientLearnsTheServicePortFromSharedMemory()
        {
            var config = new QEConfig.Service();
            Assert.True(config.Initialize());
            // The port is written before the client starts, so the first value the listener gets
            // is the one already present.
            config.IPCPort = 6101;
            var client = new QEConfig.Client();
            var listener = new PortListener();
            Assert.True(client.Start(listener));

            // The first port arrives once the client starts; the next change to 6102 is reported
            // as a second call.
            Assert.Equal(6101, listener.Ports.Take());
            config.IPCPort = 6102;
            Assert.Equal(6102, listener.Ports.Take());
            Assert.Equal(6102, client.IPCPort);

            // The client is stopped and uninitialized before the service's config is
            // uninitialized.
            client.Stop();
            client.Uninitialize();
            config.Uninitialize();
        }

        private static FOTA_PROCESSOR_STATUS_INFO NewStatus(string deviceID, ChipGroupType chipGroup)
        {
            var status = new FOTA_PROCESSOR_STATUS_INFO { eChipGroupType = chipGroup };
            status.ProductInfo.DeviceID = deviceID;
            return status;
        }

        /// <summary>
        /// Compares only the chip group and the device ID, the two fields NewStatus fills.
        /// </summary>
        private static void AssertSame(in FOTA_PROCESSOR_STATUS_INFO expected, in FOTA_PROCESSOR_STATUS_INFO actual)
        {
            Assert.Equal(expected.eChipGroupType, actual.eChipGroupType);
            Assert.Equal(expected.ProductInfo.DeviceID, actual.ProductInfo.DeviceID);
        }

        /// <summary>
        /// Hands values from IPC callbacks to the test thread; Take waits at most 5000 ms, so a
        /// value that never arrives fails the test instead of hanging it.
        /// </summary>
        private sealed class BlockingQueue<T>
        {
            private readonly System.Collections.Concurrent.BlockingCollection<T> m_Items = new();

            public void Add(in T item) => m_Items.Add(item);

            public T Take()
            {
                Assert.True(m_Items.TryTake(out var item, 5000), "nothing arrived");
                return item;
            }
        }
    }
}
