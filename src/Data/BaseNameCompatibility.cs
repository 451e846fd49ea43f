using System;
using System.Collections.Generic;
using MelveVo.Plugin.Misc.ManoManoConnector.Domain;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Misc.ManoManoConnector.Data
{
    /// <summary>
    /// Represents a base name compatibility 
    /// </summary>
    public class BaseNameCompatibility : INameCompatibility
    {
        /// <summary>
        /// Gets the table names
        /// </summary>
        /// <returns></returns>
        public Dictionary<Type, string> TableNames => new Dictionary<Type, string>
        {
            {typeof(ManoManoShipment), nameof(ManoManoShipment)}
        };

        /// <summary>
        /// Gets the column name
        /// </summary>
        /// <returns></returns>
        public Dictionary<(Type, string), string> ColumnName => new Dictionary<(Type, string), string>();
    }
}
