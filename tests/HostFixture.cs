/*
 * Starts two in-process web apps on loopback ports picked by the OS: the ManoMano API app with a
 * fixed login and password, and the store host on a fresh temporary root that first receives the
 * Razor views and the plugin's plugin.json. The ManoMano address is put in the MANOMANO_API_URL
 * environment variable before the host is built. Tests then drive the host over HTTP with blocking
 * Get and Post calls, and reach its services through Scope and R. Order, Address and Hammer build
 * the XML posted to ManoMano. PlaceAndRun, StoreOrder and ManoManoOrder tie a posted order to the
 * store order made from it. The assembly attribute runs test classes one at a time, since every
 * fixture sets the same process-wide environment variable and static engine context.
 */
using System.Text.Json;
using System.Xml.Linq;
using MelveVo.Plugin.Misc.ManoManoConnector;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ManoManoConnector.Tests;

/// <summary>
/// The host (stubs/Nop.Web) on a fresh App_Data, and the ManoMano stand-in, both on loopback
/// </summary>
public class HostFixture : IDisposable
{
    /// <summary>
    /// A new, empty directory under the system temp path, so every fixture starts without App_Data;
    /// Dispose deletes it with all its content.
    /// </summary>
    public readonly string Root = Directory.CreateTempSubdirectory("nop").FullName;
    public WebApplication Host, ManoMano;
    public HttpClient Client, ManoManoClient;

    public HostFixture()
    {
        // Port 0 lets the OS choose a free port, so the real address is only known from Urls after
        // Start, which is why Start comes before Urls.First().
        ManoMano = ManoManoApi.Program.Build(["--urls", "http://127.0.0.1:0", "--login", "demo", "--password", "secret"]);
        ManoMano.Start();
        ManoManoClient = new HttpClient { BaseAddress = new Uri(ManoMano.Urls.First()) };
        // Set before StartHost runs, so the host built afterwards sees the running ManoMano app's
        // address.
        Environment.SetEnvironmentVariable("MANOMANO_API_URL", ManoMano.Urls.First());
        // Only the views and plugin.json are mirrored into Root under the same relative paths;
        // File.Copy does not overwrite, so a file already at the target would throw, which cannot
        // happen in the fresh Root.
        foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.cshtml", SearchOption.AllDirectories)
            .Append(Path.Combine(AppContext.BaseDirectory, "Plugins/Misc.ManoManoConnector/plugin.json")))
        {
            var target = Path.Combine(Root, Path.GetRelativePath(AppContext.BaseDirectory, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
        StartHost();
    }

    public void StartHost()
    {
        // Every call builds a new application on the same Root, so data and settings written there
        // survive a StopHost/StartHost pair; Client is replaced because the new host gets a new
        // port.
        Host = Nop.Web.Program.Build(["--urls", "http://127.0.0.1:0"], Root);
        Host.Start();
        Client = new HttpClient { BaseAddress = new Uri(Host.Urls.First()) };
    }

    public void StopHost() => Host.StopAsync().Wait();

    /// <summary>
    /// The action runs inside the host's scope through RunInScope and its value comes out through
    /// the captured variable; it stays default(T) if the action never runs.
    /// </summary>
    public T Scope<T>(Func<T> action)
    {
        var result = default(T);
        Nop.Web.Program.RunInScope(Host.Services, () => result = action());
        return result;
    }

    public static T R<T>() where T : class => EngineContext.Current.Resolve<T>();

    /// <summary>
    /// Blocks on Result and returns the body whatever the status code; the form string must already
    /// be URL-encoded by the caller.
    /// </summary>
    public string Post(string url, string form = "") =>
        Client.PostAsync(url, new StringContent(form, null, "application/x-www-form-urlencoded")).Result.Content.ReadAsStringAsync().Result;

    public string Get(string url) => Client.GetStringAsync(url).Result;

    public JsonElement Json(string json) => JsonDocument.Parse(json).RootElement;

    /// <summary>
    /// The test classes' constructors call this, so it is posted before every test of those
    /// classes.
    /// </summary>
    public void Install() => Post("/Admin/Plugin/Install?systemName=Misc.ManoManoConnector");

    /// <summary>
    /// Loads the current settings in one scope; with a change it applies it and saves before
    /// returning the same object, and without one it only reads.
    /// </summary>
    public ManoManoSettings Settings(Action<ManoManoSettings> change = null) => Scope(() =>
    {
        var settings = R<ISettingService>().LoadSetting<ManoManoSettings>();
        if (change != null)
        {
            change(settings);
            R<ISettingService>().SaveSetting(settings);
        }
        return settings;
    });

    public static string Address(string name, string email) =>
        $"<{name}><lastname>Dupont</lastname><firstname>Jean</firstname><address_1>1 rue X</address_1><zipcode>75001</zipcode><city>Paris</city><country_iso>FR</country_iso><email>{email}</email></{name}>";

    public const string Hammer = "<product><sku>SKU-1</sku><title>Hammer</title><price>12.45</price><quantity>2</quantity><vat_rate>20</vat_rate><shipping_vat_rate>20</shipping_vat_rate><carrier>Colissimo</carrier></product>";

    /// <summary>
    /// The totals are fixed whatever products are passed: 24.90 products plus 5.00 shipping gives
    /// 29.90. The shipping address always gets an empty email.
    /// </summary>
    public static string Order(string orderRef, string email = "jean@example.com", string products = Hammer, string status = "pending") =>
        $"<order><order_ref>{orderRef}</order_ref><status>{status}</status><total_price>29.90</total_price><products_price>24.90</products_price>" +
        $"<shipping_price>5.00</shipping_price>{Address("billing_address", email)}{Address("shipping_address", "")}<products>{products}</products></order>";

    /// <summary>
    /// Places orders at ManoMano after the last sync, then runs the sync with "Run now" a second later
    /// (ManoMano's times are to the second)
    /// </summary>
    public string PlaceAndRun(params string[] orders)
    {
        // The first pause puts LastUpdated in a later second than orders from any earlier call;
        // the second puts the manual run in a later second than the orders posted here.
        Thread.Sleep(1100);
        Settings(s => s.LastUpdated = DateTime.UtcNow);
        // All orders go to ManoMano in one content/datas envelope.
        ManoManoClient.PostAsync("/orders", new StringContent($"<content><datas>{string.Concat(orders)}</datas></content>")).Wait();
        Thread.Sleep(1100);
        return Post("/Admin/ManoManoSettings/ManualRunTask");
    }

    /// <summary>
    /// Single throws when ManoMano holds no order with that ref, or more than one.
    /// </summary>
    public XElement ManoManoOrder(string orderRef) =>
        XDocument.Parse(ManoManoClient.GetStringAsync("/orders").Result).Descendants("order").Single(o => (string)o.Element("order_ref") == orderRef);

    public JsonElement[] Orders() => Json(Get("/Admin/Order/List")).EnumerateArray().ToArray();

    /// <summary>
    /// Matches the store order whose notes contain ManoManoOrderId= plus the ref; Single throws
    /// InvalidOperationException when there is none or several, which tests use to show an order
    /// was not imported.
    /// </summary>
    public JsonElement StoreOrder(string orderRef) =>
        Orders().Single(o => o.GetProperty("notes").EnumerateArray().Any(n => n.GetString() == "ManoManoOrderId=" + orderRef));

    /// <summary>
    /// The host is stopped before ManoMano and before Root is deleted recursively.
    /// </summary>
    public void Dispose()
    {
        StopHost();
        ManoMano.StopAsync().Wait();
        Directory.Delete(Root, true);
    }
}
