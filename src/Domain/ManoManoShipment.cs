using Nop.Core;

namespace MelveVo.Plugin.Misc.ManoManoConnector.Domain
{
    /// <summary>
    /// Represents a shipment waiting to send its tracking number to ManoMano
    /// </summary>
    public partial class ManoManoShipment : BaseEntity
    {
        /// <summary>
        /// Gets or sets the nopCommerce shipment identifier
        /// </summary>
        public int ShipmentId { get; set; }
    }
}
