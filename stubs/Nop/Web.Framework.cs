// Stand-in for the parts of nopCommerce 4.20's Nop.Web.Framework and admin mapping that the plug-in calls:
// web helper, work and store context, base controller and models, resource labels, settings mapping.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.Mapper;
using Nop.Services.Localization;
using Nop.Services.Stores;
using Nop.Web.Framework.Models;

namespace Nop.Web.Framework
{
    public partial class WebHelper : IWebHelper
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IStoreService _storeService;

        public WebHelper(IHttpContextAccessor httpContextAccessor, IStoreService storeService)
        {
            this._httpContextAccessor = httpContextAccessor;
            this._storeService = storeService;
        }

        /// <summary>
        /// Gets "scheme://host/" of the current request
        /// </summary>
        public virtual string GetStoreHost(bool useSsl)
        {
            var request = this._httpContextAccessor.HttpContext?.Request;
            if (request == null)
                return new Uri(this._storeService.GetAllStores().First().Url).GetLeftPart(UriPartial.Authority) + "/";
            return $"{(useSsl ? "https" : request.Scheme)}://{request.Host}/";
        }

        /// <summary>
        /// Gets the store location: the current request's host and path base, else the store URL
        /// </summary>
        public virtual string GetStoreLocation(bool? useSsl = null)
        {
            var request = this._httpContextAccessor.HttpContext?.Request;
            if (request == null)
                return this._storeService.GetAllStores().First().Url;
            return $"{this.GetStoreHost(useSsl ?? request.IsHttps).TrimEnd('/')}{request.PathBase}/";
        }
    }

    public partial class WorkContext : IWorkContext
    {
    }

    public partial class StoreContext : IStoreContext
    {
        private readonly IStoreService _storeService;

        public StoreContext(IStoreService storeService)
        {
            this._storeService = storeService;
        }

        /// <summary>
        /// Store scope of the admin's settings pages: 0 (all stores) while there is a single store
        /// </summary>
        public virtual int ActiveStoreScopeConfiguration
        {
            get
            {
                var stores = this._storeService.GetAllStores();
                return stores.Count < 2 ? 0 : stores.First().Id;
            }
        }
    }
}

namespace Nop.Web.Framework.Controllers
{
    public abstract class BasePluginController : Controller
    {
        protected virtual IActionResult AccessDeniedView()
        {
            return this.StatusCode(StatusCodes.Status403Forbidden, "Access denied");
        }
    }
}

namespace Nop.Web.Framework.Mvc.Filters
{
    /// <summary>
    /// Admin area only; the host's signed-in user is the store administrator
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class AuthorizeAdminAttribute : Attribute
    {
    }
}

namespace Nop.Web.Framework.Models
{
    public partial class BaseNopModel
    {
        public BaseNopModel()
        {
            this.CustomProperties = new Dictionary<string, object>();
        }

        public Dictionary<string, object> CustomProperties { get; set; }
    }

    public interface ISettingsModel
    {
        int ActiveStoreScopeConfiguration { get; set; }
    }
}

namespace Nop.Web.Framework.Mvc.ModelBinding
{
    /// <summary>
    /// Display name of a model property, from the locale string resource of the key
    /// </summary>
    public class NopResourceDisplayNameAttribute : DisplayNameAttribute
    {
        public NopResourceDisplayNameAttribute(string resourceKey) : base(resourceKey)
        {
            this.ResourceKey = resourceKey;
        }

        public string ResourceKey { get; }

        public override string DisplayName => EngineContext.Current.Resolve<ILocalizationService>().GetResource(this.ResourceKey);
    }
}

namespace Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions
{
    public static class MappingExtensions
    {
        public static TModel ToSettingsModel<TModel>(this ISettings settings) where TModel : BaseNopModel, ISettingsModel
        {
            return AutoMapperConfiguration.Mapper.Map<TModel>(settings);
        }

        public static TSettings ToSettings<TSettings, TModel>(this TModel model, TSettings settings)
            where TSettings : class, ISettings, new() where TModel : BaseNopModel, ISettingsModel
        {
            return AutoMapperConfiguration.Mapper.Map(model, settings);
        }
    }
}
