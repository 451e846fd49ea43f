namespace MelveVo.Plugin.Misc.ManoManoConnector.Domain
{
    /// <summary>
    /// Represents the mapping of a ManoMano order to a nopCommerce order
    /// </summary>
    public class ManoManoToNopOrder
    {
        /// <summary>
        /// Identifier of the nopCommerce order that was created for ManoManoOrderId.
        /// </summary>
        public int OrderId { get; set; }

        public string ManoManoOrderId { get; set; }
    }
}
