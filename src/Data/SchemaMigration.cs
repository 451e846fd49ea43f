/*
 * Creates the plugin's base schema as a database migration. Up first runs the data provider's
 * uninstall step, then builds the ManoManoShipment table from its entity mapping, then runs the
 * provider's install step. Down runs only the uninstall step.
 */
using FluentMigrator;
using Nop.Data.Migrations;
using MelveVo.Plugin.Misc.ManoManoConnector.Domain;

namespace MelveVo.Plugin.Misc.ManoManoConnector.Data
{
    [SkipMigrationOnUpdate]
    [NopMigration("2020/07/11 11:28:23:6451431", "MelveVo.ManoManoConnector base schema")]
    public class SchemaMigration : Migration
    {
        #region Fields

        protected IMigrationManager _migrationManager;
        protected ManoManoConnectorDataProvider _manoManoConnectorDataProvider;

        #endregion

        #region Ctor

        public SchemaMigration(IMigrationManager migrationManager, ManoManoConnectorDataProvider manoManoConnectorDataProvider)
        {
            _migrationManager = migrationManager;
            _manoManoConnectorDataProvider = manoManoConnectorDataProvider;
        }

        #endregion

        #region Methods

        public override void Up()
        {
            _manoManoConnectorDataProvider.Uninstall();
            // Create is the migration's own expression root, so the table is created as part of
            // this migration's run.
            _migrationManager.BuildTable<ManoManoShipment>(Create);
            _manoManoConnectorDataProvider.Install();
        }

        public override void Down()
        { 
            // Uninstall executes a script on SQL Server alone, so on other providers Down changes
            // nothing.
            _manoManoConnectorDataProvider.Uninstall();
        }

        #endregion
    }
}
