/*
 * Startup job that does nothing unless the plugin is installed. It reads the stored schedule task
 * by its type, assigns ManoManoConnectorDefaults.TaskType and saves the task. It then compares the
 * saved settings Version with PluginLog.Version and saves the higher value, so settings stamped by
 * an older build are brought up to date once.
 */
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
            IPluginService pluginService = EngineContext.Current.Resolve<IPluginService>();
            var pluginDescriptor = pluginService.GetPluginDescriptorBySystemName<IPlugin>(PluginLog.SystemName);
            if (pluginDescriptor == null || !pluginDescriptor.Installed) return;

            ISettingService settingService = EngineContext.Current.Resolve<ISettingService>();
            EngineContext.Current.Resolve<ManoManoConnectorObjectContext>();

            // Since Nop CE 4.10 , task type should be fully qualified name without Nop.Plugin.
            IScheduleTaskService scheduleTaskService = EngineContext.Current.Resolve<IScheduleTaskService>();
            var aScheduledTask = scheduleTaskService.GetTaskByType(ManoManoConnectorDefaults.TaskType);
            if (aScheduledTask != null)
            {
                aScheduledTask.Type = ManoManoConnectorDefaults.TaskType;
                scheduleTaskService.UpdateTask(aScheduledTask);
            }

            var settings = EngineContext.Current.Resolve<ManoManoSettings>();
            // Example: a stored Version of 3 with a PluginLog.Version of 4 saves 4. A stored value
            // that is equal or higher is left unchanged, so Version never decreases here.
            if (settings.Version < PluginLog.Version)
            {
                settings.Version = PluginLog.Version;
                settingService.SaveSetting(settings);
            }
        }

        /// <summary>
        /// Gets order of this startup task implementation
        /// </summary>
        public int Order => 100;
    }
}
