/*
 * Scheduled job that runs the ManoMano synchronization. Execute returns without work when the
 * plugin is not installed or its settings are disabled; otherwise it resolves
 * IManoManoConnectorService and calls Sync. Any exception is written to the nopCommerce log, and
 * ZENDATRALogger is the fallback when that log write also throws.
 */
using System;
using Nop.Core;
using Nop.Core.Infrastructure;
using MelveVo.Plugin.Misc.ManoManoConnector.Services;
using Nop.Services.Logging;
using Nop.Services.Plugins;
using Nop.Services.Tasks;
using MelveVo.Plugin.Misc.ManoManoConnector.Logger;

namespace MelveVo.Plugin.Misc.ManoManoConnector
{
    public partial class ManoManoConnectorTask : IScheduleTask
    {
        private readonly IPluginService _pluginService;

        public ManoManoConnectorTask(IPluginService pluginService)
        {
            _pluginService = pluginService;
        }

        public void Execute()
        {
            try
            {

                var pluginDescriptor = _pluginService.GetPluginDescriptorBySystemName<IPlugin>(PluginLog.SystemName);
                if (pluginDescriptor == null || !pluginDescriptor.Installed)
                    return;

                // Settings are resolved from the container rather than loaded for a store id, so a
                // single Enabled flag governs the whole run.
                var settings = EngineContext.Current.Resolve<ManoManoSettings>();
                if (!settings.Enabled)
                    return;

                var synchronizationService = EngineContext.Current.Resolve<IManoManoConnectorService>();
                synchronizationService.Sync();
            }
            catch (Exception ex)
            {
                //log error
                try
                {
                    EngineContext.Current.Resolve<ILogger>().Error("ManoMano synchronization failed", ex);
                }
                catch (Exception ex2)
                {
                    // The fallback message joins both exception messages, so the synchronization
                    // error is kept even when the nopCommerce log itself failed.
                    var zendatraLog = new ZENDATRALogger(true);
                    zendatraLog.LogMessage("ManoMano synchronization failed: " + ex.Message + ". Then can't write in nopLog: " + ex2.Message);
                }
            }

        }
    }

}
