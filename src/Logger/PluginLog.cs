using System;

namespace MelveVo.Plugin.Misc.ManoManoConnector.Logger
{
    /// <summary>
    /// Represents the plugin's identity: names, folder, version and licence keys
    /// </summary>
    public static class PluginLog
    {
        /// <summary>
        /// System name, as in plugin.json
        /// </summary>
        public const string SystemName = "Misc.ManoManoConnector";

        /// <summary>
        /// Plugin folder
        /// </summary>
        public const string Folder = "~/Plugins/Misc.ManoManoConnector";

        /// <summary>
        /// Plugin version (1.09)
        /// </summary>
        public const int Version = 109;

        /// <summary>
        /// Key of the setting that holds the serial number (ManoManoSettings.SerialNumber)
        /// </summary>
        public const string SystemName3 = "manomanosettings.serialnumber";

        /// <summary>
        /// Licence key of this plugin
        /// </summary>
        public const string SystemName2 = "ManoManoConnector";

        /// <summary>
        /// Licence key of all MelveVo plugins
        /// </summary>
        public const string SystemName2All = "MelveVoAllPlugins";

        /// <summary>
        /// Release date of the supported nopCommerce version (4.20)
        /// </summary>
        public static readonly DateTime NopCommerceReleaseDate = new DateTime(2019, 6, 26);
    }
}
