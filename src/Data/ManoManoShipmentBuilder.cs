using FluentMigrator.Builders.Create.Table;
using Nop.Data.Mapping.Builders;
using MelveVo.Plugin.Misc.ManoManoConnector.Domain;

namespace MelveVo.Plugin.Misc.ManoManoConnector.Data
{
    /// <summary>
    /// Represents a ManoMano shipment entity builder
    /// </summary>
    public class ManoManoShipmentBuilder : NopEntityBuilder<ManoManoShipment>
    {
        #region Methods

        /// <summary>
        /// Apply entity configuration
        /// </summary>
        /// <param name="table">Create table expression builder</param>
        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            table.WithColumn(nameof(ManoManoShipment.ShipmentId)).AsInt32().NotNullable();
        }

        #endregion
    }
}
