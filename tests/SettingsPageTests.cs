/*
 * Exercises the settings page at one URL: rendered labels, current values and selected options,
 * the not-registered and expired notices, a full form post and what it stores, a rejected post,
 * and Run now with the downloadable debug log. xUnit makes a new class instance per test, so the
 * constructor installs before every test. The host is shared, so each test sets the settings it
 * relies on instead of trusting what another test saved.
 */
using MelveVo.Plugin.Misc.ManoManoConnector;
using MelveVo.Plugin.Misc.ManoManoConnector.Logger;
using static ManoManoConnector.Tests.HostFixture;

namespace ManoManoConnector.Tests;

/// <summary>
/// The settings page: render, save, invalid form, licence notice, Run now and the debug log
/// </summary>
public class SettingsPageTests : IClassFixture<HostFixture>
{
    private const string Page = "/Admin/ManoManoSettings/Configure";
    private readonly HostFixture host;

    public SettingsPageTests(HostFixture host)
    {
        this.host = host;
        // Posted before every test of this class, since each test gets its own instance.
        host.Install();
    }

    [Fact]
    public void PageShowsLabelsValuesListsAndNotRegisteredNotice()
    {
        // Puts back the values the save test overwrites, so the selected options checked below are
        // known.
        host.Settings(s => { s.VirtualEmailAddress = "logistics@manomano.fr"; s.NewProduct = NewProductAdjustment.CreateNew; s.ProductKey = ProductKey.Id; });
        var html = host.Get(Page);
        Assert.Contains("<label for=\"Login\">ManoMano login</label>", html);
        Assert.Contains("<label for=\"NotImportProducts\">Do not import products</label>", html);
        Assert.Contains("value=\"logistics@manomano.fr\"", html);
        Assert.Contains("<option selected=\"selected\" value=\"CreateNew\">Create New</option>", html);
        Assert.Contains("<option selected=\"selected\" value=\"Id\">Id</option>", html);
        // No valid serial number is stored, so the page shows the not-registered notice.
        Assert.Contains("<div class=\"alert alert-error\">The plugin is not registered", html);
    }

    [Fact]
    public void SaveStoresEveryValueAndShowsItAgain()
    {
        // Every field in one URL-encoded body, with an empty VirtualEmailAddress and a serial
        // number that is not valid.
        var html = host.Post(Page, "Enabled=true&Login=demo&Password=secret&UseSandbox=true&UseOneCustomerForAllOrders=true" +
            "&NewProduct=None&ProductKey=Gtin&SendTrackNumber=true&NotImportProducts=true&showDebugInfo=true&TrackingUrl=http://t/" +
            "&VirtualEmailAddress=&LastUpdated=2026-01-02T03:04:05&SerialNumber=WRONG");

        Assert.Contains("The plugin has been updated successfully.", html);
        // The save succeeds and the page still reports not registered, since the serial sent is
        // not valid.
        Assert.Contains("The plugin is not registered", html);
        Assert.Contains("<option selected=\"selected\" value=\"None\">None</option>", html);
        Assert.Contains("<input type=\"checkbox\" checked=\"checked\" data-val=\"true\" data-val-required=\"The Do not import products field is required.\"", html);
        var s = host.Settings();
        Assert.Equal((true, "demo", "secret", true, true, NewProductAdjustment.None, ProductKey.Gtin, true, true, true, "http://t/"),
            (s.Enabled, s.Login, s.Password, s.UseSandbox, s.UseOneCustomerForAllOrders, s.NewProduct, s.ProductKey, s.SendTrackNumber, s.NotImportProducts, s.showDebugInfo, s.TrackingUrl));
        // The empty email field is stored as the fixed domain value shown, LastUpdated is kept as
        // posted, and the wrong serial is saved as sent.
        Assert.Equal(("@anonymat.manomano.net", new DateTime(2026, 1, 2, 3, 4, 5), "WRONG"), (s.VirtualEmailAddress, s.LastUpdated, s.SerialNumber));
    }

    [Fact]
    public void InvalidFormSavesNothing()
    {
        // LastUpdated that is not a date makes the form invalid, so the page comes back without
        // the success message and Login keeps its old value.
        var html = host.Post(Page, "Login=other&LastUpdated=notadate");
        Assert.Contains("name=\"Login\"", html);
        Assert.DoesNotContain("updated successfully", html);
        Assert.NotEqual("other", host.Settings().Login);
    }

    [Fact]
    public void ExpiredLicenceShowsExpiredNotice()
    {
        // The validator is resolved in a scope and changed afterwards, so the page request sees
        // the new IsExpired value.
        var validator = host.Scope(() => R<TestDataPlugin>());
        validator.IsExpired = true;
        Assert.Contains("<div class=\"alert alert-error\">The serial number has expired.</div>", host.Get(Page));
        // RefreshRegister resets the licence state after the check, since the host is shared with
        // the other tests of the class.
        host.Scope(() => { validator.RefreshRegister(); return validator.IsExpired; });
    }

    [Fact]
    public void RunNowSyncsAndWritesTheDebugLogThatCanBeDownloadedAndCleared()
    {
        // The debug log is a text file in the App_Data of the fixture's root.
        var logFile = Path.Combine(host.Root, "App_Data", "Misc.ManoManoConnector.txt");
        host.Settings(s => { s.Login = "demo"; s.Password = "secret"; s.showDebugInfo = true; s.NotImportProducts = false; });
        // Cleared first, so the check further down sees only lines written by this run; with no
        // file, GetLogFile answers with the settings page.
        host.Get("/Admin/ManoManoSettings/ClearLogFile");
        Assert.Contains("name=\"Login\"", host.Get("/Admin/ManoManoSettings/GetLogFile"));

        // showDebugInfo is on, so the run writes its steps to the log file.
        Assert.Contains("\"result\":true", host.PlaceAndRun(Order("L1")));
        Assert.Equal("Hammer", host.StoreOrder("L1").GetProperty("items")[0].GetProperty("name").GetString());
        Assert.Contains("Manomano Order Ref:L1", host.Get("/Admin/ManoManoSettings/GetLogFile"));

        // ClearLogFile deletes the file and returns the settings page.
        Assert.Contains("name=\"Login\"", host.Get("/Admin/ManoManoSettings/ClearLogFile"));
        Assert.False(File.Exists(logFile));
    }
}
