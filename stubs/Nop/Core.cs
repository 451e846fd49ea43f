// Stand-in for the parts of nopCommerce 4.20's Nop.Core that the plug-in calls: base entity, helpers,
// cache, configuration, repository contract and the engine that resolves services.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Autofac;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Configuration;

namespace Nop.Core
{
    public abstract partial class BaseEntity
    {
        public int Id { get; set; }
    }

    public class NopException : Exception
    {
        public NopException(string message) : base(message) { }
    }

    public static class CommonHelper
    {
        /// <summary>
        /// Splits a camel-cased enum name into words ("CreateNew" -> "Create New")
        /// </summary>
        public static string ConvertEnum(string str)
        {
            return string.IsNullOrEmpty(str) ? string.Empty : Regex.Replace(str, "(?<=[a-z0-9])([A-Z])", " $1").Trim();
        }
    }

    public interface IWebHelper
    {
        string GetStoreLocation(bool? useSsl = null);
        string GetStoreHost(bool useSsl);
    }

    /// <summary>
    /// Work context; the host's only user is the store administrator
    /// </summary>
    public interface IWorkContext
    {
    }

    public interface IStoreContext
    {
        int ActiveStoreScopeConfiguration { get; }
    }
}

namespace Nop.Core.Caching
{
    public interface ICacheManager
    {
        T Get<T>(string key, Func<T> acquire);
        void RemoveByPrefix(string prefix);
    }

    public class MemoryCacheManager : ICacheManager
    {
        private readonly ConcurrentDictionary<string, object> _cache = new ConcurrentDictionary<string, object>();

        public virtual T Get<T>(string key, Func<T> acquire)
        {
            return (T)this._cache.GetOrAdd(key, k => acquire());
        }

        public virtual void RemoveByPrefix(string prefix)
        {
            foreach (var key in this._cache.Keys.Where(k => k.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
                this._cache.TryRemove(key, out _);
        }
    }
}

namespace Nop.Core.Configuration
{
    /// <summary>
    /// Marks a class whose properties are stored as settings
    /// </summary>
    public interface ISettings
    {
    }

    /// <summary>
    /// Startup configuration (appsettings "Nop" section in nopCommerce); the plug-in reads none of it
    /// </summary>
    public partial class NopConfig
    {
    }
}

namespace Nop.Core.Data
{
    public partial interface IRepository<TEntity> where TEntity : BaseEntity
    {
        IQueryable<TEntity> Table { get; }
        TEntity GetById(object id);
        void Insert(TEntity entity);
        void Update(TEntity entity);
        void Delete(TEntity entity);
    }
}

namespace Nop.Core.Infrastructure
{
    public interface INopStartup
    {
        void ConfigureServices(IServiceCollection services, IConfiguration configuration);
        void Configure(IApplicationBuilder application);
        int Order { get; }
    }

    public interface IStartupTask
    {
        void Execute();
        int Order { get; }
    }

    public interface ITypeFinder
    {
        IEnumerable<Type> FindClassesOfType<T>();
    }

    /// <summary>
    /// Finds classes in nopCommerce's and the plug-ins' assemblies
    /// </summary>
    public class TypeFinder : ITypeFinder
    {
        private readonly Assembly[] _assemblies;

        public TypeFinder(IEnumerable<Assembly> assemblies)
        {
            this._assemblies = assemblies.Distinct().ToArray();
        }

        public virtual IEnumerable<Type> FindClassesOfType<T>()
        {
            return this._assemblies.SelectMany(a => a.GetTypes())
                .Where(t => typeof(T).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract);
        }
    }

    public interface INopFileProvider
    {
        string MapPath(string path);
    }

    public class NopFileProvider : INopFileProvider
    {
        public NopFileProvider(string root)
        {
            this.Root = root;
        }

        public string Root { get; }

        /// <summary>
        /// Maps a virtual path ("~/App_Data/x.txt") to a physical path under the host's content root
        /// </summary>
        public virtual string MapPath(string path)
        {
            return Path.Combine(this.Root, path.TrimStart('~', '/').Replace('/', Path.DirectorySeparatorChar));
        }
    }

    public class NopEngine
    {
        private static readonly AsyncLocal<IServiceProvider> _taskScope = new AsyncLocal<IServiceProvider>();

        public NopEngine(IServiceProvider serviceProvider)
        {
            this.ServiceProvider = serviceProvider;
        }

        public IServiceProvider ServiceProvider { get; }

        /// <summary>
        /// The scope the host opened for the schedule task or start-up task running on this flow
        /// </summary>
        public IServiceProvider TaskScope
        {
            get => _taskScope.Value;
            set => _taskScope.Value = value;
        }

        protected virtual IServiceProvider GetServiceProvider()
        {
            return this.ServiceProvider.GetService<IHttpContextAccessor>()?.HttpContext?.RequestServices
                ?? this.TaskScope ?? this.ServiceProvider;
        }

        public T Resolve<T>() where T : class
        {
            return (T)this.GetServiceProvider().GetService(typeof(T));
        }

        public IEnumerable<T> ResolveAll<T>()
        {
            return this.GetServiceProvider().GetServices<T>();
        }

        /// <summary>
        /// Builds a type that is not registered, with its dependencies from the container
        /// </summary>
        public object ResolveUnregistered(Type type)
        {
            return ActivatorUtilities.CreateInstance(this.GetServiceProvider(), type);
        }
    }

    public static class EngineContext
    {
        public static NopEngine Current { get; private set; }

        public static NopEngine Create(IServiceProvider serviceProvider)
        {
            return Current = new NopEngine(serviceProvider);
        }
    }
}

namespace Nop.Core.Infrastructure.DependencyManagement
{
    public interface IDependencyRegistrar
    {
        void Register(ContainerBuilder builder, ITypeFinder typeFinder, NopConfig config);
        int Order { get; }
    }
}

namespace Nop.Core.Infrastructure.Mapper
{
    public interface IOrderedMapperProfile
    {
        int Order { get; }
    }

    public static class AutoMapperConfiguration
    {
        public static AutoMapper.IMapper Mapper { get; private set; }

        public static void Init(AutoMapper.MapperConfiguration config)
        {
            Mapper = config.CreateMapper();
        }
    }
}
