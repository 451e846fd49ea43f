/*
 * Plugin configuration persisted through ISettingService. Install writes the first values. The
 * scheduled task checks Enabled, the event consumer checks Enabled and SendTrackNumber per store,
 * and UpdateStartUpTask raises Version when PluginLog.Version is higher.
 */
using System;
using Nop.Core.Configuration;

namespace MelveVo.Plugin.Misc.ManoManoConnector
{
    public class ManoManoSettings : ISettings
    {
        public bool Enabled { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public bool UseSandbox { get; set; }
        public bool UseOneCustomerForAllOrders { get; set; }

        public NewProductAdjustment NewProduct { get; set; }

        public string VirtualEmailAddress { get; set; }
        public bool SendTrackNumber { get; set; }
        public bool NotImportProducts { get; set; }
        public string TrackingUrl { get; set; }
        public bool showDebugInfo { get; set; }

        public string SerialNumber { get; set; }
        public int Version { get; set; }

        public DateTime LastUpdated { get; set; }

        public ProductKey ProductKey { get; set; }
    }
}
