/*
 * Runs the plugin's sync against the ManoMano API app and checks the store orders it makes:
 * customers, addresses, totals, items and notes, how products are matched, created or skipped, and
 * how ManoMano statuses map. It also checks what the store sends back to ManoMano when an order
 * ships, is cancelled or refunded. Each test posts orders with its own refs through PlaceAndRun
 * and finds them by their ManoManoOrderId note, so orders left by other tests on the shared host
 * do no harm. The constructor installs and applies Reset before every test, and tests that need
 * other settings pass only their change to Reset.
 */
using System.Text.Json;
using MelveVo.Plugin.Misc.ManoManoConnector;
using MelveVo.Plugin.Misc.ManoManoConnector.Extensions;
using MelveVo.Plugin.Misc.ManoManoConnector.Services;
using Nop.Core.Data;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;
using Nop.Services.Catalog;
using Nop.Services.Orders;
using static ManoManoConnector.Tests.HostFixture;

namespace ManoManoConnector.Tests;

/// <summary>
/// The sync and the events against the ManoMano stand-in: import, accept, tracking, refuse, refund, and their rules
/// </summary>
public class SyncTests : IClassFixture<HostFixture>
{
    private readonly HostFixture host;

    public SyncTests(HostFixture host)
    {
        this.host = host;
        host.Install();
        this.Reset();
    }

    /// <summary>
    /// The baseline: credentials that the ManoMano app accepts, matching by Sku, creating unknown
    /// products, one customer per order, importing items and sending tracking. The change runs
    /// last, so it overrides any baseline value.
    /// </summary>
    private void Reset(Action<ManoManoSettings> change = null) => host.Settings(s =>
    {
        (s.Login, s.Password, s.ProductKey, s.NewProduct, s.VirtualEmailAddress) = ("demo", "secret", ProductKey.Sku, NewProductAdjustment.CreateNew, "virtual@example.com");
        (s.UseOneCustomerForAllOrders, s.NotImportProducts, s.SendTrackNumber, s.TrackingUrl) = (false, false, true, "http://track/");
        change?.Invoke(s);
    });

    /// <summary>
    /// Unlike Hammer this product has no carrier and no shipping VAT, and its price is 10.
    /// </summary>
    private static string Product(string sku, string quantity = "1") =>
        $"<product><sku>{sku}</sku><title>Item {sku}</title><price>10</price><quantity>{quantity}</quantity><vat_rate>20</vat_rate></product>";

    private static int Id(JsonElement order) => order.GetProperty("id").GetInt32();

    private static string[] Notes(JsonElement order) => order.GetProperty("notes").EnumerateArray().Select(n => n.GetString()).ToArray();

    private static JsonElement[] Items(JsonElement order) => order.GetProperty("items").EnumerateArray().ToArray();

    /// <summary>
    /// Inserts straight through the repository in a scope; the entity comes back with the Id the
    /// insert gave it.
    /// </summary>
    private T Insert<T>(T entity) where T : Nop.Core.BaseEntity => host.Scope(() => { R<IRepository<T>>().Insert(entity); return entity; });

    /// <summary>
    /// An order of the store that did not come from ManoMano
    /// </summary>
    private Order StoreOnlyOrder(JsonElement like) => host.Scope(() =>
    {
        // The new order copies the imported order's customer and billing address, but it has no
        // ManoManoOrderId note.
        var model = R<IOrderService>().GetOrderById(Id(like));
        var order = new Order { CustomerId = model.CustomerId, BillingAddressId = model.BillingAddressId, OrderGuid = Guid.NewGuid(), CreatedOnUtc = DateTime.UtcNow };
        R<IOrderService>().InsertOrder(order);
        return order;
    });

    [Fact]
    public void ImportMakesStoreOrdersOnceWithCustomersAddressesItemsTotalsAndNote()
    {
        // Stock starts at 10 and is managed, so the 3 ordered in I2 leave 7.
        var stocked = Insert(new Product { Name = "Stocked", Sku = "STOCK-1", ManageInventoryMethod = ManageInventoryMethod.ManageStock, StockQuantity = 10 });
        var placed = DateTime.UtcNow;
        // I2 has an empty billing email, so its customer takes the VirtualEmailAddress.
        Assert.Contains("\"result\":true", host.PlaceAndRun(Order("I1", "i1@example.com"), Order("I2", "", Product("STOCK-1", "3"))));

        var first = host.StoreOrder("I1");
        Assert.Equal(("i1@example.com", "Paris", "France", "Processing", "Paid", "NotYetShipped", "Colissimo"),
            (first.GetProperty("customerEmail").GetString(), first.GetProperty("billingAddress").GetProperty("city").GetString(),
            first.GetProperty("shippingAddress").GetProperty("country").GetString(), first.GetProperty("orderStatus").GetString(),
            first.GetProperty("paymentStatus").GetString(), first.GetProperty("shippingStatus").GetString(), first.GetProperty("shippingMethod").GetString()));
        // 24.90 incl. 20% VAT is 20.75 excl.; 5.00 shipping incl. 20% is 4.17 excl.
        Assert.Equal((24.90m, 20.75m, 5.00m, 4.17m, 4.98m, 29.90m), (first.GetProperty("orderSubtotalInclTax").GetDecimal(),
            first.GetProperty("orderSubtotalExclTax").GetDecimal(), first.GetProperty("orderShippingInclTax").GetDecimal(),
            first.GetProperty("orderShippingExclTax").GetDecimal(), first.GetProperty("orderTax").GetDecimal(), first.GetProperty("orderTotal").GetDecimal()));
        var item = Items(first).Single();
        // 12.45 / 1.2 = 10.375 gives the unit price 10.38 excluding VAT; 2 × 12.45 = 24.90 is the
        // line total including VAT.
        Assert.Equal(("SKU-1", "Hammer", 2, 12.45m, 10.38m, 24.90m), (item.GetProperty("sku").GetString(), item.GetProperty("name").GetString(),
            item.GetProperty("quantity").GetInt32(), item.GetProperty("unitPriceInclTax").GetDecimal(), item.GetProperty("unitPriceExclTax").GetDecimal(), item.GetProperty("priceInclTax").GetDecimal()));
        Assert.Equal(["ManoManoOrderId=I1"], Notes(first));

        var second = host.StoreOrder("I2");
        Assert.Equal("virtual@example.com", second.GetProperty("customerEmail").GetString());
        // STOCK-1 is matched by Sku, the baseline ProductKey, so the existing product is used
        // instead of a new one.
        Assert.Equal(stocked.Id, Items(second).Single().GetProperty("productId").GetInt32());
        Assert.Equal(7, host.Scope(() => R<IRepository<Product>>().GetById(stocked.Id).StockQuantity));

        // the orders placed before the last sync are not imported again
        var count = host.Orders().Length;
        // A run with no new orders adds none.
        host.Post("/Admin/ManoManoSettings/ManualRunTask");
        Assert.Equal(count, host.Orders().Length);

        // nor when they are fetched again: the import finds them by their note
        host.Settings(s => s.LastUpdated = placed);
        host.Post("/Admin/ManoManoSettings/ManualRunTask");
        Assert.Equal(count, host.Orders().Length);
    }

    [Fact]
    public void ProductKeyFindsProductsAndAttributeCombinations()
    {
        var product = Insert(new Product { Name = "Keyed", Sku = "K-SKU", ManufacturerPartNumber = "K-MPN", Gtin = "K-GTIN" });
        var combined = Insert(new Product { Name = "Combined" });
        Insert(new ProductAttributeCombination { ProductId = combined.Id, Sku = "C-SKU", ManufacturerPartNumber = "C-MPN", Gtin = "C-GTIN" });
        // Each case names the key, the value sent as the ManoMano sku, and the product expected.
        // The last three match an attribute combination and expect its parent product.
        var cases = new[] { (ProductKey.Id, product.Id.ToString(), product.Id), (ProductKey.Sku, "K-SKU", product.Id), (ProductKey.ManufacturerPartNumber, "K-MPN", product.Id),
            (ProductKey.Gtin, "K-GTIN", product.Id), (ProductKey.Sku, "C-SKU", combined.Id), (ProductKey.ManufacturerPartNumber, "C-MPN", combined.Id), (ProductKey.Gtin, "C-GTIN", combined.Id) };
        foreach (var (key, sku, expected) in cases)
        {
            Reset(s => s.ProductKey = key);
            // The ref joins key and value, so it is unique per case.
            host.PlaceAndRun(Order($"K{key}{sku}", products: Product(sku)));
            Assert.Equal(expected, Items(host.StoreOrder($"K{key}{sku}")).Single().GetProperty("productId").GetInt32());
        }
    }

    [Fact]
    public void NewProductCreatesUsesOneVirtualOrSkipsUnknownProducts()
    {
        // The baseline CreateNew makes a product that takes the ManoMano sku and title.
        host.PlaceAndRun(Order("N1", products: Product("NEW-1")));
        var created = Items(host.StoreOrder("N1")).Single();
        Assert.Equal(("NEW-1", "Item NEW-1"), (created.GetProperty("sku").GetString(), created.GetProperty("name").GetString()));

        Reset(s => s.NewProduct = NewProductAdjustment.UseOneVirtualProduct);
        host.PlaceAndRun(Order("N2", products: Product("NEW-2") + Product("NEW-3")));
        var items = Items(host.StoreOrder("N2"));
        Assert.Equal(2, items.Length);
        // Both lines point at one shared product whose sku is UseOneVirtualProduct.
        Assert.All(items, i => Assert.Equal(("UseOneVirtualProduct", items[0].GetProperty("productId").GetInt32()), (i.GetProperty("sku").GetString(), i.GetProperty("productId").GetInt32())));

        Reset(s => s.NewProduct = NewProductAdjustment.None);
        host.PlaceAndRun(Order("N3", products: Product("NEW-4")));
        // With None the unknown product is skipped, but the order is still imported, with no
        // items.
        Assert.Empty(Items(host.StoreOrder("N3")));
    }

    [Fact]
    public void OneCustomerForAllOrdersAndNotImportProducts()
    {
        // Both orders go to one customer with the configured email, whatever email ManoMano sent;
        // NotImportProducts leaves them without items.
        Reset(s => { s.UseOneCustomerForAllOrders = true; s.NotImportProducts = true; s.VirtualEmailAddress = "all@example.com"; });
        host.PlaceAndRun(Order("O1", "o1@example.com"), Order("O2", "o2@example.com"));
        Assert.All(new[] { host.StoreOrder("O1"), host.StoreOrder("O2") }, o =>
        {
            Assert.Equal("all@example.com", o.GetProperty("customerEmail").GetString());
            Assert.Empty(Items(o));
        });
    }

    [Fact]
    public void StatusesMapCanceledIsSkipped()
    {
        // T4 comes as canceled and is not imported; the other statuses map as asserted below.
        host.PlaceAndRun(Order("T1", status: "refused"), Order("T2", status: "refunded"), Order("T3", status: "shipped"), Order("T4", status: "canceled"));
        Assert.Equal(("Processing", "Refunded"), (host.StoreOrder("T1").GetProperty("orderStatus").GetString(), host.StoreOrder("T1").GetProperty("paymentStatus").GetString()));
        Assert.Equal("Refunded", host.StoreOrder("T2").GetProperty("paymentStatus").GetString());
        Assert.Equal(("Paid", "Shipped"), (host.StoreOrder("T3").GetProperty("paymentStatus").GetString(), host.StoreOrder("T3").GetProperty("shippingStatus").GetString()));
        // StoreOrder's Single throws InvalidOperationException because no order carries the T4
        // note.
        Assert.Throws<InvalidOperationException>(() => host.StoreOrder("T4"));

        // an imported order cancelled at ManoMano is cancelled in the store
        host.PlaceAndRun(Order("T1", status: "canceled"));
        Assert.Equal(("Cancelled", "Refunded"), (host.StoreOrder("T1").GetProperty("orderStatus").GetString(), host.StoreOrder("T1").GetProperty("paymentStatus").GetString()));
    }

    [Fact]
    public void EmptyLoginOrWrongPasswordImportsNothing()
    {
        // Both an empty login and a wrong password leave the posted order unimported.
        Reset(s => s.Login = "");
        host.PlaceAndRun(Order("W1"));
        Reset(s => s.Password = "wrong");
        host.PlaceAndRun(Order("W2"));
        Assert.DoesNotContain(host.Orders(), o => Notes(o).Any(n => n is "ManoManoOrderId=W1" or "ManoManoOrderId=W2"));
    }

    [Fact]
    public void ShippedOrderIsAcceptedOnceAndNothingQueuedWithSendTrackNumberOff()
    {
        // With SendTrackNumber off, shipping the order queues no shipment for ManoMano.
        Reset(s => s.SendTrackNumber = false);
        host.PlaceAndRun(Order("A1"));
        host.Post($"/Admin/Order/Ship?id={Id(host.StoreOrder("A1"))}&trackingNumber=TRK-A");
        Assert.Empty(host.Scope(() => R<IManoManoConnectorService>().GetManoManoShipments()));

        // an accept that ManoMano refuses is tried again at the next sync
        Reset(s => (s.SendTrackNumber, s.Password) = (false, "wrong"));
        host.Post("/Admin/ManoManoSettings/ManualRunTask");
        Assert.Equal(["ManoManoOrderId=A1"], Notes(host.StoreOrder("A1")));

        Reset(s => s.SendTrackNumber = false);
        // Two runs with the right password leave one acceptance note, so an accepted order is not
        // accepted again.
        host.Post("/Admin/ManoManoSettings/ManualRunTask");
        host.Post("/Admin/ManoManoSettings/ManualRunTask");
        Assert.Equal("accepted", (string)host.ManoManoOrder("A1").Element("status"));
        Assert.Equal(["ManoManoOrderId=A1", "Order Accepted at Manomano"], Notes(host.StoreOrder("A1")));
    }

    [Fact]
    public void ShipmentSendsTrackingToManoMano()
    {
        host.PlaceAndRun(Order("S1"));
        var order = host.StoreOrder("S1");
        // A store order without a ManoMano note sits beside the imported one, and shipping the
        // imported order still queues exactly one shipment.
        StoreOnlyOrder(order);
        host.Post($"/Admin/Order/Ship?id={Id(order)}&trackingNumber=TRK-S");
        Assert.Single(host.Scope(() => R<IManoManoConnectorService>().GetManoManoShipments()));

        // a tracking that ManoMano refuses stays queued
        Reset(s => s.Password = "wrong");
        host.Post("/Admin/ManoManoSettings/ManualRunTask");
        Assert.Single(host.Scope(() => R<IManoManoConnectorService>().GetManoManoShipments()));

        // the order of a second store is sent with that store
        Reset();
        var store = Insert(new Store { Name = "Second", Url = "http://second/" });
        // The order is moved to a second store before the run; the store is deleted right after
        // the run.
        host.Scope(() => { var o = R<IOrderService>().GetOrderById(Id(order)); o.StoreId = store.Id; R<IOrderService>().UpdateOrder(o); return o; });
        host.Post("/Admin/ManoManoSettings/ManualRunTask");
        host.Scope(() => { R<IRepository<Store>>().Delete(R<IRepository<Store>>().GetById(store.Id)); return store; });
        // The ManoMano app keeps every field sent for a shipment as an element with a name
        // attribute, with product fields indexed from 1.
        var shipping = host.ManoManoOrder("S1").Element("shipping").Elements().ToDictionary(p => (string)p.Attribute("name"), p => p.Value);
        Assert.Equal(("TRK-S", "http://track/", "Colissimo", "SKU-1", "2", DateTime.UtcNow.ToString("yyyy-MM-dd")),
            (shipping["tracking_code"], shipping["tracking_url"], shipping["carrier"], shipping["products[1][reference_sku]"], shipping["products[1][reference_quantity]"], shipping["shipped_at"]));
        Assert.Contains("Tracking Update to Manomano OK", Notes(host.StoreOrder("S1")));
        Assert.Empty(host.Scope(() => R<IManoManoConnectorService>().GetManoManoShipments()));
    }

    [Fact]
    public void CancelRefusesAtManoManoOrNotesTheFailure()
    {
        // C1 is cancelled with working credentials; C2 is cancelled after the password is broken.
        host.PlaceAndRun(Order("C1"), Order("C2"));
        host.Post($"/Admin/Order/Cancel?id={Id(host.StoreOrder("C1"))}");
        Assert.Equal("refused", (string)host.ManoManoOrder("C1").Element("status"));
        Assert.Contains("Cancelled in ManoMano Marketplace", Notes(host.StoreOrder("C1")));

        Reset(s => s.Password = "wrong");
        host.Post($"/Admin/Order/Cancel?id={Id(host.StoreOrder("C2"))}");
        // The failed refuse leaves C2 pending at ManoMano, and a failure note is added to the
        // store order.
        Assert.Equal("pending", (string)host.ManoManoOrder("C2").Element("status"));
        Assert.Contains("Try to cancell order in ManoMano Marketplace, but failed!", Notes(host.StoreOrder("C2")));
    }

    [Fact]
    public void RefundAtManoManoOnlyForManoManoOrders()
    {
        host.PlaceAndRun(Order("R1"));
        var order = host.StoreOrder("R1");
        // Runs RefundOrder for 10 in a scope and returns its bool.
        bool Refund(int id) => host.Scope(() => R<IManoManoConnectorService>().RefundOrder(R<IOrderService>().GetOrderById(id), 10m));
        Assert.True(Refund(Id(order)));
        Assert.Equal("refunded", (string)host.ManoManoOrder("R1").Element("status"));
        // A store order without a ManoManoOrderId note is not refunded at ManoMano.
        Assert.False(Refund(StoreOnlyOrder(order).Id));

        Reset(s => s.Password = "wrong");
        // With the wrong password the refund of the ManoMano order returns false.
        Assert.False(Refund(Id(order)));
    }

    [Fact]
    public void ProductLookUpsByMpnAndGtin()
    {
        // The deleted product shares the MPN and GTIN, so the lookups must pass it over and return
        // the other one.
        Insert(new Product { Name = "Deleted", ManufacturerPartNumber = "L-MPN", Gtin = "L-GTIN", Deleted = true });
        var product = Insert(new Product { Name = "Found", ManufacturerPartNumber = "L-MPN", Gtin = "L-GTIN" });
        var combination = Insert(new ProductAttributeCombination { ProductId = product.Id, ManufacturerPartNumber = "LC-MPN", Gtin = "LC-GTIN" });
        host.Scope(() =>
        {
            var products = R<IProductService>();
            var attributes = R<IProductAttributeService>();
            // The padded value still finds the product, so the lookup ignores surrounding spaces.
            Assert.Equal(product.Id, products.GetProductByManufacturerPartNumber(" L-MPN ").Id);
            Assert.Equal(product.Id, products.GetProductByGtin("L-GTIN").Id);
            Assert.Equal(combination.Id, attributes.GetProductAttributeCombinationByManufacturerPartNumber("LC-MPN").Id);
            Assert.Equal(combination.Id, attributes.GetProductAttributeCombinationByGtin("LC-GTIN").Id);
            // Empty or null keys find nothing and return null.
            Assert.Null(products.GetProductByGtin(""));
            Assert.Null(attributes.GetProductAttributeCombinationByManufacturerPartNumber(null));
            return 0;
        });
    }
}
