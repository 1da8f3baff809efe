using System.Collections.Concurrent;
using QECommon;
using Xunit;

namespace Service.Tests;

/// <summary>
/// A client of the service as the program's clients join it: the product list of QE_PRODUCT_MANAGEMENT
/// (ClientProductManager), and the channel that a product opens under its device id.
/// </summary>
public sealed class ProductClient : IDisposable
{
    private sealed class ProductList : ClientProductManager
    {
        public readonly ConcurrentDictionary<string, PRODUCT_INFO> Online = new();

        protected override void OnProductList(PRODUCT_INFO[] deviceList, uint validCount)
        {
            base.OnProductList(deviceList, validCount);
            foreach (var info in deviceList.Take((int)validCount))
            {
                Online[info.DeviceID] = info;
            }
        }

        protected override void OnProductOnline(in PRODUCT_INFO info)
        {
            base.OnProductOnline(in info);
            Online[info.DeviceID] = info;
        }

        protected override void OnProductReady(in PRODUCT_INFO info)
        {
            base.OnProductReady(in info);
            Online[info.DeviceID] = info;
        }

        protected override void OnProductOffline(in PRODUCT_INFO info)
        {
            base.OnProductOffline(in info);
            Online.TryRemove(info.DeviceID, out _);
        }
    }

    private readonly QEIPC.Client m_IPC;
    private readonly ProductList m_Products = new();
    private readonly List<ClientIPC> m_Channels = new();

    public ProductClient(ServiceFixture service)
    {
        m_IPC = service.Connect();
        Assert.True(m_Products.Start(m_IPC));
    }

    /// <summary>Waits for a product of the type to be online with all its device interfaces (ready); its device id.</summary>
    public string WaitOnline(string productType)
    {
        string? id = null;
        Assert.True(ServiceFixture.WaitFor(() => (id = m_Products.Online.Values.FirstOrDefault(p => p.ProductType == productType && p.eStatus == DeviceStatus.READY).DeviceID) != null, 10000),
            $"{productType} never came online ready");
        return id!;
    }

    public bool IsOnline(string deviceID) => m_Products.Online.ContainsKey(deviceID);

    /// <summary>The product's channel, named by its device id.</summary>
    public ClientIPC Open(string deviceID)
    {
        var channel = new ClientIPC();
        Assert.True(channel.Start(m_IPC, deviceID));
        m_Channels.Add(channel);
        return channel;
    }

    public void Dispose()
    {
        foreach (var channel in m_Channels)
        {
            channel.Stop();
        }
        m_Products.Stop();
        m_IPC.Destroy();
    }
}

/// <summary>Keeps the values that a subscribed property notifies.</summary>
public sealed class Notified<_Property, _ValueType> : IPropListened<_Property, _ValueType>
{
    public readonly BlockingCollection<_ValueType> Values = new();

    public void OnChanged(in _ValueType value) => Values.Add(value);

    public bool WaitFor(Func<_ValueType, bool> condition)
    {
        var until = DateTime.UtcNow.AddSeconds(5);
        while (Values.TryTake(out var value, until - DateTime.UtcNow > TimeSpan.Zero ? until - DateTime.UtcNow : TimeSpan.Zero))
        {
            if (condition(value))
            {
                return true;
            }
        }
        return false;
    }
}
