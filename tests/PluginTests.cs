/*
 * Checks the plugin lifecycle on one running host: install state and the configuration link,
 * default settings, the scheduled task, a localized resource, the start-up task raising the stored
 * version after a restart, and what uninstall removes. The second test inserts the task by hand
 * while the plugin is not installed, shows a scheduler run succeeds without importing, then
 * installs and shows the same run imports. It also drops the plugin's table and shows a manual run
 * still answers with success while logging the failure. Both tests start uninstalled and end by
 * uninstalling, so they pass in either order.
 */
using MelveVo.Plugin.Misc.ManoManoConnector;
using MelveVo.Plugin.Misc.ManoManoConnector.Logger;
using MelveVo.Plugin.Misc.ManoManoConnector.Services;
using System.Text.Json;
using MelveVo.Plugin.Misc.ManoManoConnector.Data;
using Nop.Core.Data;
using Nop.Core.Domain.Logging;
using Nop.Core.Domain.Tasks;
using Nop.Services.Localization;
using Nop.Services.Tasks;
using static ManoManoConnector.Tests.HostFixture;

namespace ManoManoConnector.Tests;

/// <summary>
/// Install, configuration link, start-up task, scheduler and uninstall, through the host
/// </summary>
public class PluginTests(HostFixture host) : IClassFixture<HostFixture>
{
    /// <summary>
    /// Looks the task up by type in a new scope on every call, so it sees the latest changes; it
    /// yields null once the task is gone, as asserted after uninstall.
    /// </summary>
    private ScheduleTask Task() => host.Scope(() => R<IScheduleTaskService>().GetTaskByType(ManoManoConnectorDefaults.TaskType));

    [Fact]
    public void InstallLinkRestartAndUninstall()
    {
        // Takes the first listed plugin; its null configuration link here needs the fixture to
        // start with the plugin not installed.
        Assert.Equal(JsonValueKind.Null, host.Json(host.Get("/Admin/Plugin/List"))[0].GetProperty("configurationUrl").ValueKind);
        host.Install();

        var plugin = host.Json(host.Get("/Admin/Plugin/List"))[0];
        Assert.True(plugin.GetProperty("installed").GetBoolean());
        var settings = host.Settings();
        Assert.True(settings.Enabled);
        Assert.Equal(("logistics@manomano.fr", NewProductAdjustment.CreateNew, ProductKey.Id, PluginLog.Version),
            (settings.VirtualEmailAddress, settings.NewProduct, settings.ProductKey, settings.Version));
        // Task() is called twice, so name and interval come from two separate lookups.
        Assert.Equal(("Mano Connect task", 3600), (Task().Name, Task().Seconds));
        Assert.Empty(host.Scope(() => R<IManoManoConnectorService>().GetManoManoShipments()));
        Assert.Equal("Enabled", host.Scope(() => R<ILocalizationService>().GetResource("Admin.MelveVo.Plugin.Misc.ManoManoConnector.Settings.Enabled")));

        // the configuration link opens the settings page
        var url = plugin.GetProperty("configurationUrl").GetString();
        // The link is checked by its ending only, since the host's loopback address changes per
        // run.
        Assert.EndsWith("/Admin/ManoManoSettings/Configure", url);
        Assert.Contains("name=\"Login\"", host.Client.GetStringAsync(url).Result);

        // the start-up task raises the stored version
        host.Settings(s => s.Version = 100);
        // The restart reuses Root, so the stored Version 100 survives and the start-up task must
        // raise it back to PluginLog.Version.
        host.StopHost();
        host.StartHost();
        Assert.Equal(PluginLog.Version, host.Settings().Version);

        host.Post("/Admin/Plugin/Uninstall?systemName=Misc.ManoManoConnector");
        Assert.False(host.Json(host.Get("/Admin/Plugin/List"))[0].GetProperty("installed").GetBoolean());
        Assert.Null(Task());
        // After uninstall Version loads as 0, the int default.
        Assert.Equal(0, host.Settings().Version);
        // Any exception passes; the service call is only required to fail once the plugin is gone.
        Assert.ThrowsAny<Exception>(() => host.Scope(() => R<IManoManoConnectorService>().GetManoManoShipments()));
    }

    [Fact]
    public void SchedulerRunsTheTaskOnlyWhileInstalled()
    {
        // Sets the task interval and saves it; it returns 0 only because Scope needs a value.
        void Every(int seconds) => host.Scope(() => { var t = Task(); t.Seconds = seconds; R<IScheduleTaskService>().UpdateTask(t); return 0; });
        // Inserted before any install; with a one-second interval the scheduler runs it and sets
        // LastSuccessUtc, yet no order is imported.
        host.Scope(() => { R<IScheduleTaskService>().InsertTask(new ScheduleTask { Name = "t", Seconds = 3600, Type = ManoManoConnectorDefaults.TaskType, Enabled = true }); return 0; });
        host.ManoManoClient.PostAsync("/orders", new StringContent($"<content><datas>{Order("S1")}</datas></content>")).Wait();
        Every(1);
        // 2.5 seconds gives a one-second task time for at least one scheduler run.
        Thread.Sleep(2500);
        Assert.NotNull(Task().LastSuccessUtc);
        Assert.Empty(host.Orders());
        // Removed so that Install creates its own task instead of meeting this one.
        host.Scope(() => { R<IScheduleTaskService>().DeleteTask(Task()); return 0; });

        host.Install();
        // LastUpdated an hour back puts order S1, posted earlier in this test, after the last
        // sync.
        host.Settings(s => { s.Login = "demo"; s.Password = "secret"; s.LastUpdated = DateTime.UtcNow.AddHours(-1); });
        Every(1);
        Thread.Sleep(2500);
        // 29.90 is the total_price written by Order.
        Assert.Equal(29.90m, host.StoreOrder("S1").GetProperty("orderTotal").GetDecimal());

        // a failing sync (its table gone) is logged, not thrown
        host.Settings(s => s.SendTrackNumber = true);
        // Drops the plugin's tables while it is still installed, so the next run fails inside the
        // sync.
        host.Scope(() => { R<ManoManoConnectorObjectContext>().Uninstall(); return 0; });
        Assert.Contains("\"result\":true", host.Post("/Admin/ManoManoSettings/ManualRunTask"));
        Assert.True(host.Scope(() => R<IRepository<Log>>().Table.Any(l => l.ShortMessage == "ManoMano synchronization failed")));
        // Leaves the host uninstalled for whichever test runs next.
        host.Post("/Admin/Plugin/Uninstall?systemName=Misc.ManoManoConnector");
    }
}
