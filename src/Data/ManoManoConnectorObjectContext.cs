using MelveVo.Plugin.Misc.ManoManoConnector.Domain;
using Microsoft.EntityFrameworkCore;
using Nop.Data;

namespace MelveVo.Plugin.Misc.ManoManoConnector.Data
{
    /// <summary>
    /// Represents the plugin object context
    /// </summary>
    public class ManoManoConnectorObjectContext : DbContext, IDbContext
    {
        #region Ctor

        public ManoManoConnectorObjectContext(DbContextOptions<ManoManoConnectorObjectContext> options) : base(options)
        {
        }

        #endregion

        #region Utilities

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<ManoManoShipment>().ToTable(nameof(ManoManoShipment));
            base.OnModelCreating(modelBuilder);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Install object context: create the plugin table
        /// </summary>
        public void Install()
        {
            this.Database.ExecuteSqlRaw(this.Database.GenerateCreateScript());
        }

        /// <summary>
        /// Uninstall object context: drop the plugin table
        /// </summary>
        public void Uninstall()
        {
            this.Database.ExecuteSqlRaw($"DROP TABLE IF EXISTS \"{nameof(ManoManoShipment)}\"");
        }

        #endregion
    }
}
