using System;

namespace MelveVo.Plugin.Misc.ManoManoConnector.Domain
{
    /// <summary>
    /// Represents a request to place a ManoMano order in the store
    /// </summary>
    public class ProcessManoManoRequest
    {
        public int StoreId { get; set; }

        public int CustomerId { get; set; }

        public string CustomerEmail { get; set; }

        public string PaymentMethodSystemName { get; set; }

        public ManoManoOrder ManoManoOrder { get; set; }

        /// <summary>
        /// The ManoMano reference is kept separately from the ManoManoOrder object.
        /// </summary>
        public string ManoManoOrderId { get; set; }

        /// <summary>
        /// Guid given to the nopCommerce order that gets created.
        /// </summary>
        public Guid OrderGuid { get; set; }

        public decimal OrderTotal { get; set; }
    }
}
