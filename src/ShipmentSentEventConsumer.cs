/*
 * Reacts to nopCommerce order events for orders that came from ManoMano, which are recognised by
 * an order note containing ManoManoOrderId=. A sent shipment is queued as a ManoManoShipment
 * record when the order's store has the plugin enabled and SendTrackNumber on. A cancelled order
 * is refused on the marketplace, and the outcome is recorded as a private order note. Refund
 * events are received but ignored.
 */
using System.Linq;
using MelveVo.Plugin.Misc.ManoManoConnector.Services;
using MelveVo.Plugin.Misc.ManoManoConnector.Domain;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Services.Orders;
using Nop.Services.Localization;
using System;

namespace MelveVo.Plugin.Misc.ManoManoConnector
{
    /// <summary>
    /// Represents shipment sent event consumer
    /// </summary>
    public class ShipmentSentEventConsumer :
        IConsumer<ShipmentSentEvent>,
        IConsumer<OrderCancelledEvent>,
        IConsumer<OrderRefundedEvent>
    {
        /// <summary>
        /// Any note containing this text marks the order as a ManoMano order. The id that follows
        /// it is not read here.
        /// </summary>
        private const string ManoManoOrderIdPattern = "ManoManoOrderId=";

        #region Fields
        private readonly IOrderService _orderService;
        private readonly ISettingService _settingService;
        private readonly IManoManoConnectorService _manomanoConnectorService;

        #endregion

        #region Ctor

        public ShipmentSentEventConsumer(IOrderService orderService, ISettingService settingService, IManoManoConnectorService manomanoConnectorService)
        {

            _manomanoConnectorService = manomanoConnectorService;
            _orderService = orderService;
            _settingService = settingService;
        }

        #endregion

        public void HandleEvent(ShipmentSentEvent eventMessage)
        {
            if (eventMessage.Shipment == null) return;
            if (eventMessage.Shipment.Order == null) return;

            var mmOrderNote = eventMessage.Shipment.Order.OrderNotes.FirstOrDefault(n => n.Note
                           .Contains(ManoManoOrderIdPattern));
                    if (mmOrderNote == null) return;

            // Settings are loaded for the order's store, so each store's Enabled and
            // SendTrackNumber flags apply separately.
            ManoManoSettings settings = _settingService.LoadSetting<ManoManoSettings>(eventMessage.Shipment.Order.StoreId);

            if (!settings.Enabled || !settings.SendTrackNumber) return;
            // Only the shipment id is stored in the record. No tracking data is copied.
            _manomanoConnectorService.InsertManoManoShipment(new ManoManoShipment() { ShipmentId = eventMessage.Shipment.Id });

        }

        public void HandleEvent(OrderCancelledEvent eventMessage)
        {
            var odr = eventMessage.Order;
            if (odr == null) return;
            var mmOrderNote = odr.OrderNotes.FirstOrDefault(n => n.Note
                           .Contains(ManoManoOrderIdPattern));
            if (mmOrderNote == null) return;
            var settings = _settingService.LoadSetting<ManoManoSettings>(odr.StoreId);
            if (!settings.Enabled) return;
            // A false result from RefuseOrder still adds a note, so a failed marketplace
            // cancellation shows in the order's history.
            var result = _manomanoConnectorService.RefuseOrder(odr) ? "Cancelled in ManoMano Marketplace" : "Try to cancell order in ManoMano Marketplace, but failed!";
            odr.OrderNotes.Add(new OrderNote()
            {
                Note = result,
                DisplayToCustomer = false,
                CreatedOnUtc = DateTime.UtcNow
            });
            // UpdateOrder persists the added note.
            _orderService.UpdateOrder(odr);

        }

        public void HandleEvent(OrderRefundedEvent eventMessage)
        {
            // We don't care about this event
        }
    }
}
