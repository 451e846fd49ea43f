/*
 * Carries the ManoMano connector settings between the admin configuration page and the stored
 * settings. Each label comes from a resource key. The *_OverrideForStore flags mark which values
 * are overridden for the store in ActiveStoreScopeConfiguration. The two select lists supply the
 * choices for NewProduct and ProductKey.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;
using System;
using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.ManoManoConnector.Models
{
    public class ManoManoSettingsModel : BaseNopModel, ISettingsModel
    {
        /// <summary>
        /// Both option lists start empty rather than null, so they can be enumerated or filled
        /// without a null check.
        /// </summary>
        public ManoManoSettingsModel()
        {
            AvailableNewProducts = new List<SelectListItem>();
            AvailableProductKeys = new List<SelectListItem>();
        }
        /// <summary>
        /// The mapping from settings skips this field, so it has to be assigned separately for each
        /// request.
        /// </summary>
        public int ActiveStoreScopeConfiguration { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ManoManoConnector.Settings.Enabled")]
        public bool Enabled { get; set; }
        /// <summary>
        /// The mapper ignores this flag, as it does the login, password and sandbox flags, so it
        /// stays false after mapping until assigned.
        /// </summary>
        public bool Enabled_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ManoManoConnector.Settings.LastUpdated")]
        public DateTime LastUpdated { get; set; }        

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ManoManoConnector.Settings.Login")]
        public string Login { get; set; }
        public bool Login_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ManoManoConnector.Settings.Password")]
        public string Password { get; set; }
        public bool Password_OverrideForStore { get; set; }


        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ManoManoConnector.Settings.UseSandbox")]
        public bool UseSandbox { get; set; }
        public bool UseSandbox_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ManoManoConnector.Settings.UseOneCustomerForAllOrders")]
        public bool UseOneCustomerForAllOrders { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ManoManoConnector.Settings.NewProduct")]
        public string NewProduct { get; set; }

        /// <summary>
        /// Choices shown for NewProduct; the constructor starts it empty.
        /// </summary>
        public IList<SelectListItem> AvailableNewProducts { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ManoManoConnector.Settings.VirtualEmailAddress")]
        public string VirtualEmailAddress { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ManoManoConnector.Settings.SendTrackNumber")]
        public bool SendTrackNumber { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ManoManoConnector.Settings.NotImportProducts")]
        public bool NotImportProducts { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ManoManoConnector.Settings.ProductKey")]
        public string ProductKey { get; set; }
        public bool ProductKey_OverrideForStore { get; set; }

        /// <summary>
        /// Choices shown for ProductKey; the constructor starts it empty.
        /// </summary>
        public IList<SelectListItem> AvailableProductKeys { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ManoManoConnector.Settings.TrackingUrl")]
        public string TrackingUrl { get; set; }
        public bool TrackingUrl_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ManoManoConnector.Settings.SerialNumber")]
        public string SerialNumber { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ManoManoConnector.Settings.showDebugInfo")]
        public bool showDebugInfo { get; set; }

        /// <summary>
        /// StoreUrl and IsRegisted are ignored when mapping from settings, so after mapping they
        /// hold null and false until assigned.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ManoManoConnector.Settings.StoreUrl")]
        public string StoreUrl { get; set; }
        public bool IsRegisted { get; set; }
    }
}
