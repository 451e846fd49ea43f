using System;
using Autofac;
using MelveVo.Plugin.Misc.ManoManoConnector.Data;
using Nop.Core;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Tasks;
using Nop.Services.Plugins;
using MelveVo.Plugin.Misc.ManoManoConnector.Logger;

namespace MelveVo.Plugin.Misc.ManoManoConnector
{
    public class UpdateStartUpTask : IStartupTask
    {
        public void Execute()
        {
            IPluginService _pluginService = EngineContext.Current.Resolve<IPluginService>();
            var pluginDescriptor = _pluginService.GetPluginDescriptorBySystemName<IPlugin>(PluginLog.SystemName);
            if (pluginDescriptor == null || !pluginDescriptor.Installed) return;

            ISettingService _settingService = EngineContext.Current.Resolve<ISettingService>();
            EngineContext.Current.Resolve<ManoManoConnectorObjectContext>();

            // Since Nop CE 4.10 , task type should be fully qualified name without Nop.Plugin.
            IScheduleTaskService _scheduleTaskService = EngineContext.Current.Resolve<IScheduleTaskService>();
            var aScheduledTask = _scheduleTaskService.GetTaskByType("MelveVo.Plugin.Misc.ManoManoConnector.ManoManoConnectorTask");
            if (aScheduledTask != null)
            {
                aScheduledTask.Type = "MelveVo.Plugin.Misc.ManoManoConnector.ManoManoConnectorTask";
                _scheduleTaskService.UpdateTask(aScheduledTask);
            }

            var settings = EngineContext.Current.Resolve<ManoManoSettings>();
            if (settings.Version < PluginLog.Version)
            {
                settings.Version = PluginLog.Version;
                _settingService.SaveSetting(settings);
            }
        }

        /// <summary>
        /// Gets order of this startup task implementation
        /// </summary>
        public int Order => 100;
    }
}
