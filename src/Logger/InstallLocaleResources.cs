using System.IO;
using System.Linq;
using System.Reflection;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.ManoManoConnector.Logger
{
    /// <summary>
    /// Installs the plugin's locale resources from its embedded XML file
    /// </summary>
    public class InstallLocaleResources
    {
        #region Fields

        private readonly string _resourceName;
        private readonly bool _updateExistingResources;

        #endregion

        #region Ctor

        /// <param name="resourceName">Part of the manifest name of the embedded resources file</param>
        /// <param name="updateExistingResources">Whether Update also overwrites the resources already stored</param>
        public InstallLocaleResources(string resourceName, bool updateExistingResources)
        {
            this._resourceName = resourceName;
            this._updateExistingResources = updateExistingResources;
        }

        #endregion

        #region Utilities

        /// <summary>
        /// The flag decides whether values already stored for a language are overwritten.
        /// </summary>
        private void Import(bool updateExistingResources)
        {
            var assembly = Assembly.GetExecutingAssembly();
            // First throws when no embedded resource name contains _resourceName. If several
            // contain it, the first listed wins.
            var manifestName = assembly.GetManifestResourceNames().First(n => n.Contains(this._resourceName));
            string xml;
            using (var reader = new StreamReader(assembly.GetManifestResourceStream(manifestName)))
                xml = reader.ReadToEnd();

            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
            // GetAllLanguages(true) includes hidden languages, so every language gets the same
            // XML.
            foreach (var language in EngineContext.Current.Resolve<ILanguageService>().GetAllLanguages(true))
                localizationService.ImportResourcesFromXml(language, xml, updateExistingResources);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds every resource, overwriting the stored values
        /// </summary>
        public void Install()
        {
            this.Import(true);
        }

        /// <summary>
        /// Adds the missing resources
        /// </summary>
        public void Update()
        {
            // With the constructor flag false, stored values are left unchanged and only missing
            // ones are added.
            this.Import(this._updateExistingResources);
        }

        #endregion
    }
}
