/*
 * Runs SQL script files from the SchemaFiles subfolder of the plugin folder against the store
 * database during install, uninstall and version updates. A script name is mapped to a path and
 * read as text, then handed to the SQL Server or MySQL provider's script executor. A missing file
 * yields an empty string, which is skipped without error. Uninstall runs DbUninstall.sql only on
 * SQL Server, and Update refreshes localization resources before it applies any script tied to a
 * version.
 */
using Nop.Data;
using Nop.Data.Extensions;
using Nop.Core.Infrastructure;
using MelveVo.Plugin.Misc.ManoManoConnector.Logger;

namespace MelveVo.Plugin.Misc.ManoManoConnector.Data
{
    public class ManoManoConnectorDataProvider
    {
        #region Fields

        private readonly INopDataProvider _dataProvider;
        private readonly INopFileProvider _fileProvider;

        #endregion

        #region Ctor

        public ManoManoConnectorDataProvider(INopDataProvider nopDataProvider, INopFileProvider fileProvider)
        {
            _dataProvider = nopDataProvider;
            _fileProvider = fileProvider;
        }

        #endregion

        #region Utilities
                
        private string GetFileContent(string file)
        {
            // The path is built from PluginLog.Folder, so scripts must sit in its SchemaFiles
            // subfolder.
            var filePath = _fileProvider.MapPath(PluginLog.Folder + "/SchemaFiles/" + file);

            if (!_fileProvider.FileExists(filePath))
            {
                return "";
            }

            return _fileProvider.ReadAllText(filePath, System.Text.Encoding.Default);
        }

        private void InstallSchema(string script)
        {
            if (string.IsNullOrWhiteSpace(script))
            {
                return;
            }

            // Only SQL Server and MySQL providers execute scripts; on any other provider the
            // script is read but not run.
            if (_dataProvider is MsSqlNopDataProvider)
            {
                (_dataProvider as MsSqlNopDataProvider).ExecuteSqlScript(script);
                return;
            }

            if (_dataProvider is MySqlNopDataProvider)
            {
                (_dataProvider as MySqlNopDataProvider).ExecuteSqlScript(script);
            }
        }

        private void InstallSchemaFiles(string file)
        {
            var script = GetFileContent(file);
            InstallSchema(script);
        }
        private void InstallData()
        {
        }
        private void UnInstallData()
        {
        }

        #endregion

        #region Methods

        public void Install()
        {
            InstallData();
        }

        public void Uninstall()
        {
            var script = "";

            // Only SQL Server gets an uninstall script; on MySQL the name stays empty and nothing
            // is executed.
            if (_dataProvider is MsSqlNopDataProvider)
            {
                script = "DbUninstall.sql";
            }

            if (!string.IsNullOrWhiteSpace(script))
            {
                InstallSchemaFiles(script);
            }

            UnInstallData();
        }

        public void Update(int version)
        {
            var installLocaleResources = new InstallLocaleResources(PluginLog.Folder + "/Localizations.xml", false);
            installLocaleResources.Update();

            // Version 109, for example, applies DbUpdateAdd-v1.00.sql; any other version only
            // refreshes the localizations.
            switch (version)
            {
                case 109:
                    InstallSchemaFiles("DbUpdateAdd-v1.00.sql");
                    InstallData();
                    break;
            }
        }

        #endregion
    }
}
