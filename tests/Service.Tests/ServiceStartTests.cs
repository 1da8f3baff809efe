using QECommon;
using Xunit;

namespace Service.Tests;

/// <summary>
/// The started service: its log is written, its port is published in the shared config, and a client on
/// 127.0.0.1 reads a property of the app channel and the product list of the product management channel.
/// </summary>
[Collection("Service")]
public sealed class ServiceStartTests(ServiceFixture service)
{
    private sealed class ProductList : ClientProductManager
    {
        public PRODUCT_INFO[]? Products;

        protected override void OnProductList(PRODUCT_INFO[] deviceList, uint validCount)
        {
            base.OnProductList(deviceList, validCount);
            Products = deviceList[..(int)validCount];
        }
    }

    [Fact]
    public void ClientReadsTheAppAndProductManagementChannels()
    {
        Assert.Contains("QuantumServer", File.ReadAllText(service.LogPath));

        QEIPC.Client ipc = service.Connect();
        var app = new ClientIPC();
        var products = new ProductList();
        try
        {
            Assert.True(app.Start(ipc, "QE_SERVICE_APP"));
            var showLightingCard = new AlwaysShowLightingCardProp.Client();
            byte value = 0xFF;
            Assert.True(ServiceFixture.WaitFor(() => showLightingCard.GetSync(app, ref value, 500)), "no answer on QE_SERVICE_APP");
            Assert.InRange(value, 0, 1);

            Assert.True(products.Start(ipc));
            Assert.True(ServiceFixture.WaitFor(() => products.Products != null), "no product list on QE_PRODUCT_MANAGEMENT");
        }
        finally
        {
            products.Stop();
            app.Stop();
            ipc.Destroy();
        }
    }
}
