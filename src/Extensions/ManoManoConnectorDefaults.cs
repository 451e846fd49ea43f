namespace MelveVo.Plugin.Misc.ManoManoConnector
{
    /// <summary>
    /// Represents constants of the ManoManoConnector plugin
    /// </summary>
    public static class ManoManoConnectorDefaults
    {
        /// <summary>
        /// Task type
        /// </summary>
        public const string TaskType = "MelveVo.Plugin.Misc.ManoManoConnector.ManoManoConnectorTask";

        /// <summary>
        /// Old task type
        /// </summary>
        public const string OldTaskType =
            "MelveVo.Plugin.Misc.ManoManoConnector.ManoManoConnectorTask, MelveVo.Plugin.Misc.ManoManoConnector";

        /// <summary>
        /// Task name
        /// </summary>
        public const string TaskName = "ManoMano Connector";
    }
}
