/*
 * Installs and removes the plugin within nopCommerce. Install saves default ManoManoSettings,
 * creates the plugin's database objects through ManoManoConnectorObjectContext, registers an
 * hourly scheduled task keyed by ManoManoConnectorDefaults.TaskType and loads locale resources.
 * Uninstall deletes the task, the settings and the database objects. The admin configuration page
 * is reached through a URL built from the current store location.
 */
using System;
using Nop.Core.Domain.Tasks;
using MelveVo.Plugin.Misc.ManoManoConnector.Data;
using MelveVo.Plugin.Misc.ManoManoConnector.Services;
using MelveVo.Plugin.Misc.ManoManoConnector.Logger;
using Nop.Core;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Plugins;
using Nop.Services.Tasks;
using Nop.Services.Common;

namespace MelveVo.Plugin.Misc.ManoManoConnector
{
    public class ManoManoConnectorPlugin : BasePlugin, IMiscPlugin
    {
        #region Fields

        private readonly IWebHelper _webHelper;
        private readonly ISettingService _settingService;
        private readonly IScheduleTaskService _scheduleTaskService;

        #endregion

        #region Ctor

        public ManoManoConnectorPlugin(ISettingService settingService, IScheduleTaskService scheduleTaskService,
            IWebHelper webHelper)
        {
            this._settingService = settingService;
            this._scheduleTaskService = scheduleTaskService;
            this._webHelper = webHelper;
        }

        #endregion

        public override string GetConfigurationPageUrl()
        {
            // The admin path is appended directly to the store location, which in nopCommerce
            // already ends with a slash.
            return $"{_webHelper.GetStoreLocation()}Admin/ManoManoSettings/Configure";
        }

        public override void Install()
        {
            // These are the defaults written on install. Version is stamped with
            // PluginLog.Version, so UpdateStartUpTask finds nothing to raise until that value
            // grows.
            var settings = new ManoManoSettings()
            {
                Enabled = true,
                SerialNumber = "",
                showDebugInfo = false,
                VirtualEmailAddress = "logistics@manomano.fr",
                NewProduct = NewProductAdjustment.CreateNew,
                LastUpdated = DateTime.UtcNow,
                ProductKey = ProductKey.Id,
                Version = PluginLog.Version
            };
            _settingService.SaveSetting(settings);
            EngineContext.Current.Resolve<ManoManoConnectorObjectContext>().Install();

            // The existence check keeps a reinstall from adding a second task of the same type.
            // Seconds = 3600 runs the task once an hour.
            if (_scheduleTaskService.GetTaskByType(ManoManoConnectorDefaults.TaskType) == null)
            {
                _scheduleTaskService.InsertTask(new ScheduleTask
                {
                    Name = "Mano Connect task",
                    Seconds = 3600,
                    Type = ManoManoConnectorDefaults.TaskType,
                    Enabled = true,
                    StopOnError = false
                });
            }
            var installLocalResources = new InstallLocaleResources("MelveVo.Plugin.Misc.ManoManoConnector", false);
            installLocalResources.Install();

            base.Install();
        }

        public override void Uninstall()
        {
            // Uninstall undoes Install. The task is deleted only if one is found, then the
            // settings and the plugin's database objects are removed.
            var aScheduledTask = _scheduleTaskService.GetTaskByType(ManoManoConnectorDefaults.TaskType);
            if (aScheduledTask != null)
            {
                _scheduleTaskService.DeleteTask(aScheduledTask);
            }

            //settings
            _settingService.DeleteSetting<ManoManoSettings>();

            //data
            EngineContext.Current.Resolve<ManoManoConnectorObjectContext>().Uninstall();

            base.Uninstall();
        }
    }
}
