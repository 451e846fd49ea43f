// Stand-in for nopCommerce 4.20's settings, plug-in and schedule task services (Nop.Services.Configuration,
// Nop.Services.Plugins, Nop.Services.Tasks).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Data;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Tasks;
using Nop.Core.Infrastructure;
using Nop.Services.Logging;

namespace Nop.Services.Configuration
{
    public interface ISettingService
    {
        T GetSettingByKey<T>(string key, T defaultValue = default, int storeId = 0, bool loadSharedValueIfNotFound = false);
        ISettings LoadSetting(Type type, int storeId = 0);
        T LoadSetting<T>(int storeId = 0) where T : ISettings, new();
        void SaveSetting<T>(T settings, int storeId = 0) where T : ISettings, new();
        void SaveSetting<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true) where T : ISettings, new();
        void SaveSettingOverridablePerStore<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new();
        bool SettingExists<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings, new();
        void DeleteSetting<T>() where T : ISettings, new();
        void ClearCache();
    }

    /// <summary>
    /// Settings as key/value rows per store; key "settingsclass.property", store 0 shared by all stores
    /// </summary>
    public partial class SettingService : ISettingService
    {
        private const string SETTINGS_ALL_KEY = "Nop.setting.all";

        private readonly IRepository<Setting> _settingRepository;
        private readonly ICacheManager _cacheManager;

        public SettingService(IRepository<Setting> settingRepository, ICacheManager cacheManager)
        {
            this._settingRepository = settingRepository;
            this._cacheManager = cacheManager;
        }

        #region Utilities

        protected virtual IDictionary<(string, int), string> GetAllSettings()
        {
            return this._cacheManager.Get(SETTINGS_ALL_KEY, () =>
                this._settingRepository.Table.ToList().ToDictionary(s => (s.Name, s.StoreId), s => s.Value));
        }

        protected virtual string GetSettingKey<T, TPropType>(Expression<Func<T, TPropType>> keySelector)
        {
            return $"{typeof(T).Name}.{((MemberExpression)keySelector.Body).Member.Name}".ToLowerInvariant();
        }

        protected virtual void SetSetting(Type type, string key, object value, int storeId, bool clearCache)
        {
            key = key.Trim().ToLowerInvariant();
            var valueStr = TypeDescriptor.GetConverter(type).ConvertToInvariantString(value) ?? "";
            var setting = this._settingRepository.Table.FirstOrDefault(s => s.Name == key && s.StoreId == storeId);
            if (setting != null)
            {
                setting.Value = valueStr;
                this._settingRepository.Update(setting);
            }
            else
                this._settingRepository.Insert(new Setting { Name = key, Value = valueStr, StoreId = storeId });

            if (clearCache)
                this.ClearCache();
        }

        protected virtual void DeleteSettings(Func<Setting, bool> predicate)
        {
            foreach (var setting in this._settingRepository.Table.ToList().Where(predicate))
                this._settingRepository.Delete(setting);
            this.ClearCache();
        }

        #endregion

        #region Methods

        public virtual T GetSettingByKey<T>(string key, T defaultValue = default, int storeId = 0, bool loadSharedValueIfNotFound = false)
        {
            key = (key ?? "").Trim().ToLowerInvariant();
            var settings = this.GetAllSettings();
            if (!settings.TryGetValue((key, storeId), out var value) &&
                !(loadSharedValueIfNotFound && storeId > 0 && settings.TryGetValue((key, 0), out value)))
                return defaultValue;
            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value);
        }

        public virtual ISettings LoadSetting(Type type, int storeId = 0)
        {
            var settings = Activator.CreateInstance(type);
            // Each stored value is converted without a prior check, so a value the property's type
            // converter rejects throws here. nopCommerce instead skips properties whose type can't
            // convert from a string or whose stored value isn't valid, and leaves their defaults.
            foreach (var prop in type.GetProperties().Where(p => p.CanRead && p.CanWrite))
            {
                var value = this.GetSettingByKey<string>($"{type.Name}.{prop.Name}", null, storeId, true);
                if (value != null)
                    prop.SetValue(settings, TypeDescriptor.GetConverter(prop.PropertyType).ConvertFromInvariantString(value));
            }
            return (ISettings)settings;
        }

        public virtual T LoadSetting<T>(int storeId = 0) where T : ISettings, new()
        {
            return (T)this.LoadSetting(typeof(T), storeId);
        }

        public virtual void SaveSetting<T>(T settings, int storeId = 0) where T : ISettings, new()
        {
            foreach (var prop in typeof(T).GetProperties().Where(p => p.CanRead && p.CanWrite))
                this.SetSetting(prop.PropertyType, $"{typeof(T).Name}.{prop.Name}", prop.GetValue(settings), storeId, false);
            this.ClearCache();
        }

        public virtual void SaveSetting<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true)
            where T : ISettings, new()
        {
            this.SetSetting(typeof(TPropType), this.GetSettingKey(keySelector), keySelector.Compile()(settings), storeId, clearCache);
        }

        public virtual void SaveSettingOverridablePerStore<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector,
            bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new()
        {
            if (overrideForStore || storeId == 0)
                this.SaveSetting(settings, keySelector, storeId, clearCache);
            else
            {
                var key = this.GetSettingKey(keySelector);
                this.DeleteSettings(s => s.Name == key && s.StoreId == storeId);
            }
        }

        public virtual bool SettingExists<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0)
            where T : ISettings, new()
        {
            return this.GetSettingByKey<string>(this.GetSettingKey(keySelector), null, storeId) != null;
        }

        public virtual void DeleteSetting<T>() where T : ISettings, new()
        {
            var prefix = typeof(T).Name.ToLowerInvariant() + ".";
            this.DeleteSettings(s => s.Name.StartsWith(prefix));
        }

        public virtual void ClearCache()
        {
            this._cacheManager.RemoveByPrefix(SETTINGS_ALL_KEY);
        }

        #endregion
    }
}

namespace Nop.Services.Plugins
{
    public interface IPlugin
    {
        PluginDescriptor PluginDescriptor { get; set; }
        string GetConfigurationPageUrl();
        void Install();
        void Uninstall();
    }

    public abstract class BasePlugin : IPlugin
    {
        public virtual PluginDescriptor PluginDescriptor { get; set; }

        public virtual string GetConfigurationPageUrl() => null;

        public virtual void Install()
        {
            EngineContext.Current.Resolve<IPluginService>().SetInstalled(this.PluginDescriptor.SystemName, true);
        }

        public virtual void Uninstall()
        {
            EngineContext.Current.Resolve<IPluginService>().SetInstalled(this.PluginDescriptor.SystemName, false);
        }
    }

    /// <summary>
    /// A plug-in as its plugin.json describes it
    /// </summary>
    public class PluginDescriptor
    {
        public string FriendlyName { get; set; }
        public string SystemName { get; set; }
        public string Version { get; set; }
        [JsonPropertyName("FileName")]
        public string AssemblyFileName { get; set; }
        [JsonIgnore]
        public Type PluginType { get; set; }
        [JsonIgnore]
        public bool Installed { get; set; }

        public virtual TPlugin Instance<TPlugin>() where TPlugin : class, IPlugin
        {
            var plugin = (TPlugin)EngineContext.Current.ResolveUnregistered(this.PluginType);
            plugin.PluginDescriptor = this;
            return plugin;
        }
    }

    public interface IPluginService
    {
        IList<PluginDescriptor> GetPluginDescriptors();
        PluginDescriptor GetPluginDescriptorBySystemName<TPlugin>(string systemName) where TPlugin : class, IPlugin;
        void SetInstalled(string systemName, bool installed);
    }

    /// <summary>
    /// Reads the descriptors of Plugins/*/plugin.json, loads their assemblies, and keeps the installed list in App_Data/plugins.json
    /// </summary>
    public partial class PluginService : IPluginService
    {
        private readonly string _installedFilePath;
        private readonly IList<PluginDescriptor> _descriptors;

        public PluginService(INopFileProvider fileProvider)
        {
            this._installedFilePath = fileProvider.MapPath("~/App_Data/plugins.json");
            var installed = File.Exists(this._installedFilePath)
                ? JsonSerializer.Deserialize<InstalledPlugins>(File.ReadAllText(this._installedFilePath)).InstalledPluginNames
                : new List<string>();
            var pluginsPath = fileProvider.MapPath("~/Plugins");
            this._descriptors = (System.IO.Directory.Exists(pluginsPath) ? System.IO.Directory.GetFiles(pluginsPath, "plugin.json", SearchOption.AllDirectories) : new string[0])
                .Select(file => JsonSerializer.Deserialize<PluginDescriptor>(File.ReadAllText(file)))
                .ToList();
            foreach (var descriptor in this._descriptors)
            {
                var assembly = Assembly.Load(Path.GetFileNameWithoutExtension(descriptor.AssemblyFileName));
                descriptor.PluginType = assembly.GetTypes().First(t => typeof(IPlugin).IsAssignableFrom(t) && !t.IsAbstract);
                descriptor.Installed = installed.Contains(descriptor.SystemName);
            }
        }

        private class InstalledPlugins
        {
            public List<string> InstalledPluginNames { get; set; }
        }

        public virtual IList<PluginDescriptor> GetPluginDescriptors() => this._descriptors;

        public virtual PluginDescriptor GetPluginDescriptorBySystemName<TPlugin>(string systemName) where TPlugin : class, IPlugin
        {
            // This finds installed and uninstalled plug-ins alike. nopCommerce's lookup by default
            // searches only installed plug-ins.
            return this._descriptors.FirstOrDefault(d => d.SystemName.Equals(systemName, StringComparison.InvariantCultureIgnoreCase)
                && typeof(TPlugin).IsAssignableFrom(d.PluginType));
        }

        public virtual void SetInstalled(string systemName, bool installed)
        {
            this.GetPluginDescriptorBySystemName<IPlugin>(systemName).Installed = installed;
            var names = this._descriptors.Where(d => d.Installed).Select(d => d.SystemName).ToList();
            File.WriteAllText(this._installedFilePath, JsonSerializer.Serialize(new InstalledPlugins { InstalledPluginNames = names }));
        }
    }
}

namespace Nop.Services.Tasks
{
    public interface IScheduleTask
    {
        void Execute();
    }

    public interface IScheduleTaskService
    {
        IList<ScheduleTask> GetAllTasks(bool showHidden = false);
        ScheduleTask GetTaskByType(string type);
        void InsertTask(ScheduleTask task);
        void UpdateTask(ScheduleTask task);
        void DeleteTask(ScheduleTask task);
    }

    public partial class ScheduleTaskService : IScheduleTaskService
    {
        private readonly IRepository<ScheduleTask> _taskRepository;

        public ScheduleTaskService(IRepository<ScheduleTask> taskRepository)
        {
            this._taskRepository = taskRepository;
        }

        public virtual IList<ScheduleTask> GetAllTasks(bool showHidden = false)
        {
            return this._taskRepository.Table.Where(t => showHidden || t.Enabled).OrderByDescending(t => t.Seconds).ToList();
        }

        public virtual ScheduleTask GetTaskByType(string type)
        {
            if (string.IsNullOrWhiteSpace(type))
                return null;
            return this._taskRepository.Table.OrderByDescending(t => t.Id).FirstOrDefault(t => t.Type == type.Trim());
        }

        public virtual void InsertTask(ScheduleTask task) => this._taskRepository.Insert(task);

        public virtual void UpdateTask(ScheduleTask task) => this._taskRepository.Update(task);

        public virtual void DeleteTask(ScheduleTask task) => this._taskRepository.Delete(task);
    }

    /// <summary>
    /// Runs a schedule task: finds its IScheduleTask type in the loaded assemblies and builds it with its dependencies
    /// </summary>
    public partial class Task
    {
        public Task(ScheduleTask task)
        {
            this.ScheduleTask = task;
            this.Enabled = task.Enabled;
        }

        public ScheduleTask ScheduleTask { get; }

        public bool Enabled { get; set; }

        /// <summary>
        /// ensureRunOnOneWebFarmInstance is ignored in this stub, so the task always runs on this
        /// instance. nopCommerce runs the task under a lock when this is true, so only one web-farm
        /// instance executes it.
        /// </summary>
        public void Execute(bool throwException = false, bool ensureRunOnOneWebFarmInstance = true)
        {
            if (!this.Enabled)
                return;

            this.ScheduleTask.LastStartUtc = DateTime.UtcNow;
            try
            {
                var type = Type.GetType(this.ScheduleTask.Type) ?? AppDomain.CurrentDomain.GetAssemblies()
                    .Select(a => a.GetType(this.ScheduleTask.Type)).FirstOrDefault(t => t != null)
                    ?? throw new NopException($"Type {this.ScheduleTask.Type} is not found");
                ((IScheduleTask)EngineContext.Current.ResolveUnregistered(type)).Execute();
                this.ScheduleTask.LastEndUtc = this.ScheduleTask.LastSuccessUtc = DateTime.UtcNow;
            }
            catch (Exception exc)
            {
                this.ScheduleTask.Enabled = !this.ScheduleTask.StopOnError;
                this.ScheduleTask.LastEndUtc = DateTime.UtcNow;
                EngineContext.Current.Resolve<ILogger>().Error($"Error while running the '{this.ScheduleTask.Name}' schedule task. {exc.Message}", exc);
                if (throwException)
                    throw;
            }
            finally
            {
                EngineContext.Current.Resolve<IScheduleTaskService>().UpdateTask(this.ScheduleTask);
            }
        }
    }
}
