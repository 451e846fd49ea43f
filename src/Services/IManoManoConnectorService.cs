/*
 * Declares the connector's service contract: reading, inserting and deleting ManoMano shipment
 * records, refusing an order, refunding a given amount on an order, and running a sync.
 */
using System.Collections.Generic;
using MelveVo.Plugin.Misc.ManoManoConnector.Domain;
using Nop.Core.Domain.Orders;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Misc.ManoManoConnector.Services
{
    public interface IManoManoConnectorService
    {
        IList<ManoManoShipment> GetManoManoShipments();

        void DeleteManoManoShipment(ManoManoShipment manomanoShipment);

        void InsertManoManoShipment(ManoManoShipment manomanoShipment);

        bool RefuseOrder(Order order);

        bool RefundOrder(Order order, decimal amount);

        void Sync();
    }
}
