/*
 * Admin settings controller for the ManoMano connector, available only to users with the settings
 * permission. GET Configure loads settings for the active store scope, fills two dropdowns from
 * enums and per-store override flags, and adds license warnings before rendering. POST Configure
 * writes the posted model back: some fields always go to the global store 0, others per store. It
 * then clears the settings cache, refreshes registration and renders the GET page again. Other
 * actions clear or download the log file and run the connector's scheduled task on demand as JSON.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Domain.Tasks;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Services.Tasks;
using Nop.Web.Framework.Controllers;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using MelveVo.Plugin.Misc.ManoManoConnector.Models;
using Nop.Web.Framework.Mvc.Filters;
using System.IO;
using MelveVo.Plugin.Misc.ManoManoConnector.Logger;
using System;

namespace MelveVo.Plugin.Misc.ManoManoConnector.Controllers
{
    [AuthorizeAdmin]
    [Area("Admin")]
    public class ManoManoSettingsController : BasePluginController
    {
        private readonly ISettingService _settingService;
        private readonly IStoreService _storeService;
        private readonly ILocalizationService _localizationService;
        private readonly INotificationService _notificationService;
        private readonly IScheduleTaskService _scheduleTaskService;
        private readonly IPermissionService _permissionService;
        private readonly IWorkContext _workContext;
        private readonly IStoreContext _storeContext;
        private readonly TestDataPlugin _pluginValidator;
        /// <summary>
        /// Read once in the constructor from the global settings; a POST that changes showDebugInfo
        /// does not update it on this instance.
        /// </summary>
        private bool BolShowDebugInfo;
        private readonly ZENDATRALogger ZENDATRALogger;


        public ManoManoSettingsController(ISettingService settingService,
        IStoreService storeService,
        ILocalizationService localizationService,
        INotificationService notificationService,
        IScheduleTaskService scheduleTaskService,
        IPermissionService permissionService,
        IWorkContext workContext,
        IStoreContext storeContext,
        TestDataPlugin pluginValidator)
        {
            this._settingService = settingService;
            this._storeService = storeService;
            this._localizationService = localizationService;
            this._notificationService = notificationService;
            this._scheduleTaskService = scheduleTaskService;
            this._permissionService = permissionService;
            this._workContext = workContext;
            this._storeContext = storeContext;
            this._pluginValidator = pluginValidator;

            // Store id 0 loads the global values, so the debug flag ignores the store scope,
            // matching how showDebugInfo is saved with store 0 in the POST action.
            var manoManoSettings = _settingService.LoadSetting<ManoManoSettings>(0);
            this.BolShowDebugInfo = manoManoSettings.showDebugInfo;
            ZENDATRALogger = new ZENDATRALogger(this.BolShowDebugInfo);
        }


        #region Utilities

        /// <summary>
        /// Writes only when debug info is on; the logger itself also receives the same flag at
        /// construction.
        /// </summary>
        private void ZendatraLog(string message)
        {
            if (this.BolShowDebugInfo)
                ZENDATRALogger.LogMessage(message);

        }

        private void ErrorNotification(string message, bool encode = true)
        {
            _notificationService.ErrorNotification(message, encode);
        }

        private void SuccessNotification(string message, bool encode = true)
        {
            _notificationService.SuccessNotification(message, encode);
        }

        /// <summary>
        /// For example "Configure" gives "~/Plugins/Misc.ManoManoConnector/Views/Configure.cshtml".
        /// </summary>
        private string GetViewPath(string viewname)
        {
            return "~/Plugins/Misc.ManoManoConnector/Views/" + viewname + ".cshtml";
        }

        /// <summary>
        /// Adds notifications only and never blocks the page; the early return means an expired
        /// license shows just the expiry error, not the unregistered one as well.
        /// </summary>
        private void CheckLicense()
        {
            if (_pluginValidator.IsExpired)
            {
                ErrorNotification(_localizationService.GetResource("Plugin.Misc.ManoMano.LicenseExpired"), true);
                return;
            }

            if (!_pluginValidator.IsRegisted)
            {
                ErrorNotification(_localizationService.GetResource("Plugin.Misc.ManoMano.NotRegisted"), true);
            }

        }

        #endregion
        #region Methods

        public IActionResult Configure()
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();
            // Runs on every GET, including the re-render after a POST, before any resource strings
            // are looked up for the page or license messages.
            InstallLocaleResources installLocaleResources = new InstallLocaleResources("ManoManoConnector.Resources", false);
            installLocaleResources.Update();
            //load settings for a chosen store scope
            var storeScope = _storeContext.ActiveStoreScopeConfiguration;
            var manoManoSettings = _settingService.LoadSetting<ManoManoSettings>(storeScope);
            var model = manoManoSettings.ToSettingsModel<ManoManoSettingsModel>();
            model.ActiveStoreScopeConfiguration = storeScope;
            model.IsRegisted = _pluginValidator.IsRegisted;
            model.StoreUrl = _pluginValidator.StoreUrl;
            // Each option's value is the enum member name, which the POST action later turns back
            // with Enum.Parse; the text is a display form from ConvertEnum, and the stored value
            // is preselected.
            foreach (NewProductAdjustment rl in Enum.GetValues(typeof(NewProductAdjustment)))
            {
                model.AvailableNewProducts.Add(new SelectListItem { Text = CommonHelper.ConvertEnum(rl.ToString()), Value = rl.ToString(), Selected = rl == manoManoSettings.NewProduct });
            }

            foreach (ProductKey rl in Enum.GetValues(typeof(ProductKey)))
            {
                model.AvailableProductKeys.Add(new SelectListItem { Text = CommonHelper.ConvertEnum(rl.ToString()), Value = rl.ToString(), Selected = rl == manoManoSettings.ProductKey });
            }


            // Scope 0 means all stores, where override checkboxes do not apply; only these six
            // settings get flags, matching the six per-store saves in the POST action.
            if (storeScope > 0)
            {
                model.Enabled_OverrideForStore = _settingService.SettingExists(manoManoSettings, x => x.Enabled, storeScope);
                model.Login_OverrideForStore = _settingService.SettingExists(manoManoSettings, x => x.Login, storeScope);
                model.Password_OverrideForStore = _settingService.SettingExists(manoManoSettings, x => x.Password, storeScope);
                model.UseSandbox_OverrideForStore = _settingService.SettingExists(manoManoSettings, x => x.UseSandbox, storeScope);
                model.TrackingUrl_OverrideForStore = _settingService.SettingExists(manoManoSettings, x => x.TrackingUrl, storeScope);
                model.ProductKey_OverrideForStore = _settingService.SettingExists(manoManoSettings, x => x.ProductKey, storeScope);
            }
            CheckLicense();
            return View(GetViewPath("Configure"), model);
        }

        [HttpPost]
        public IActionResult Configure(ManoManoSettingsModel model)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();
            if (!ModelState.IsValid)
            {
                // Re-renders from stored settings through the GET action, so the invalid posted
                // values are replaced by a freshly loaded model.
                return Configure();
            }
            //load settings for a chosen store scope
            var storeScope = _storeContext.ActiveStoreScopeConfiguration;
            var manoManoSettings = _settingService.LoadSetting<ManoManoSettings>(storeScope);
            manoManoSettings = model.ToSettings(manoManoSettings);
            // Empty or null gives an empty serial; otherwise surrounding whitespace is trimmed.
            manoManoSettings.SerialNumber = string.IsNullOrEmpty(model.SerialNumber) ? "" : model.SerialNumber.Trim();
            // An empty field falls back to the "@anonymat.manomano.net" domain rather than being
            // stored empty.
            manoManoSettings.VirtualEmailAddress = string.IsNullOrEmpty(model.VirtualEmailAddress) ? "@anonymat.manomano.net" : model.VirtualEmailAddress.Trim();
            // When empty, NewProduct keeps whatever ToSettings and the loaded settings left; a
            // name that is not an enum member makes Enum.Parse throw.
            if (!string.IsNullOrEmpty(model.NewProduct))
            {
                manoManoSettings.NewProduct = (NewProductAdjustment)Enum.Parse(typeof(NewProductAdjustment), model.NewProduct);
            }

            // Unlike NewProduct, an empty ProductKey resets to Sku instead of keeping the previous
            // value.
            var productKey = ProductKey.Sku;

            if (!string.IsNullOrEmpty(model.ProductKey))
            {
                productKey = (ProductKey)Enum.Parse(typeof(ProductKey), model.ProductKey);
            }

            manoManoSettings.ProductKey = productKey;

            //save settings
            _settingService.SaveSetting(manoManoSettings, x => x.showDebugInfo, 0, false);
            _settingService.SaveSetting(manoManoSettings, x => x.SerialNumber, 0, false);
            _settingService.SaveSetting(manoManoSettings, x => x.UseOneCustomerForAllOrders, 0, false);
            _settingService.SaveSetting(manoManoSettings, x => x.NewProduct, 0, false);
            _settingService.SaveSetting(manoManoSettings, x => x.LastUpdated, 0, false);
            _settingService.SaveSetting(manoManoSettings, x => x.VirtualEmailAddress, 0,false);
            _settingService.SaveSetting(manoManoSettings, x => x.SendTrackNumber, 0,false);
            _settingService.SaveSetting(manoManoSettings, x => x.NotImportProducts, 0, false);


            // Each of these saves to the active scope when its override flag is set or the scope
            // is 0; with a specific store and no flag, that store's own value is removed so the
            // global one applies.
            _settingService.SaveSettingOverridablePerStore(manoManoSettings, x => x.Enabled, model.Enabled_OverrideForStore, storeScope, false);
            _settingService.SaveSettingOverridablePerStore(manoManoSettings, x => x.Login, model.Login_OverrideForStore, storeScope, false);
            _settingService.SaveSettingOverridablePerStore(manoManoSettings, x => x.Password, model.Password_OverrideForStore, storeScope, false);
            _settingService.SaveSettingOverridablePerStore(manoManoSettings, x => x.UseSandbox, model.UseSandbox_OverrideForStore, storeScope, false);
            _settingService.SaveSettingOverridablePerStore(manoManoSettings, x => x.TrackingUrl, model.TrackingUrl_OverrideForStore, storeScope, false);
            _settingService.SaveSettingOverridablePerStore(manoManoSettings, x => x.ProductKey, model.ProductKey_OverrideForStore, storeScope, false);
            //now clear settings cache
            _settingService.ClearCache();

            // Called only after all settings are saved and the cache is cleared.
            _pluginValidator.RefreshRegister();
            SuccessNotification(_localizationService.GetResource("Admin.Plugins.Saved"));
            // Renders the page directly instead of redirecting, so the success notification
            // appears alongside the reloaded values.
            return Configure();
        }


        public IActionResult ClearLogFile()
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();
            // Returns to the settings page whether or not there was anything to clear.
            ZENDATRALogger.ClearLogFile();
            return RedirectToAction("Configure", "ManoManoSettings", new { area = "Admin" });
        }

        public IActionResult GetLogFile()
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();
            string fileLocation = ZENDATRALogger.GetLogFilePath();
            // A missing log file gives no error; the user is simply sent back to the settings
            // page.
            if (System.IO.File.Exists(fileLocation))
            {
                // The whole file is read into memory before being sent as a download named after
                // the file.
                byte[] fileBytes = System.IO.File.ReadAllBytes(fileLocation);
                return File(fileBytes, "application/txt", Path.GetFileName(fileLocation));
            }
            return RedirectToAction("Configure", "ManoManoSettings", new { area = "Admin" });
        }

        [HttpPost]
        public IActionResult ManualRunTask(int taskid)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();
            try
            {
                // The task is found by its type string, not by the posted id, and a missing task
                // is reported through the catch block below.
                var task = _scheduleTaskService.GetTaskByType(ManoManoConnectorDefaults.TaskType);
                if (task == null)
                    throw new Exception("Schedule task cannot be loaded");

                // A wrapper with Enabled forced true, so a manual run works even when the schedule
                // is disabled; the first Execute argument makes failures throw so they reach the
                // catch.
                var taskToRun = new Task(task) { Enabled = true };
                taskToRun.Execute(true, false);
            }
            catch (Exception exc)
            {
                // Failures still return a JSON body, with result false and the exception message,
                // so the caller must inspect result rather than rely on the HTTP status.
                return Json(new { result = false, message = string.Format("Error: {0}", exc.Message) });
            }
            return Json(new { result = true, message = "Task run successfully" });
        }
        #endregion
    }
}
