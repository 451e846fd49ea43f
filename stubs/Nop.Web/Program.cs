// Stand-in for nopCommerce 4.20's Nop.Web host: creates and seeds the store's database, loads the plug-in,
// runs the schedule tasks, and answers, as JSON, the nopCommerce admin pages that install the plug-in, list, ship and cancel orders.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Autofac;
using Autofac.Builder;
using Autofac.Extensions.DependencyInjection;
using AutoMapper;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Data;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Tax;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.DependencyManagement;
using Nop.Core.Infrastructure.Mapper;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Services.Orders;
using Nop.Services.Plugins;
using Nop.Services.Shipping;
using Nop.Services.Tasks;
using Nop.Web.Framework.Infrastructure.Extensions;
using Task = Nop.Services.Tasks.Task;

namespace Nop.Web
{
    public class Program
    {
        public static void Main(string[] args) => Build(args).Run();

        /// <summary>
        /// Builds the host; its content root (Plugins/, Views/, App_Data/) is the program's folder unless given
        /// </summary>
        public static WebApplication Build(string[] args, string contentRoot = null)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = args,
                ApplicationName = typeof(Program).Assembly.GetName().Name,
                ContentRootPath = contentRoot ?? AppContext.BaseDirectory
            });
            builder.Logging.AddFilter("Microsoft", LogLevel.Warning);
            var fileProvider = new NopFileProvider(builder.Environment.ContentRootPath);
            Directory.CreateDirectory(fileProvider.MapPath("~/App_Data"));
            var pluginService = new PluginService(fileProvider);
            var typeFinder = new TypeFinder(pluginService.GetPluginDescriptors().Select(d => d.PluginType.Assembly).Append(typeof(BaseEntity).Assembly));

            var services = builder.Services;
            services.AddSingleton(new DataSettings { DataConnectionString = $"Data Source={fileProvider.MapPath("~/App_Data/nopCommerce.db")}" });
            services.AddDbContext<NopObjectContext>(options => options.UseSqlServerWithLazyLoading(services));
            services.AddHttpContextAccessor();
            var mvc = services.AddControllersWithViews().AddRazorRuntimeCompilation();
            foreach (var descriptor in pluginService.GetPluginDescriptors())
                mvc.AddApplicationPart(descriptor.PluginType.Assembly);
            var startups = typeFinder.FindClassesOfType<INopStartup>().Select(t => (INopStartup)Activator.CreateInstance(t)).OrderBy(s => s.Order).ToList();
            foreach (var startup in startups)
                startup.ConfigureServices(services, builder.Configuration);
            services.AddHostedService<TaskManager>();

            builder.Host.UseServiceProviderFactory(new AutofacServiceProviderFactory());
            builder.Host.ConfigureContainer<ContainerBuilder>(container => Register(container, typeFinder, fileProvider, pluginService));

            var app = builder.Build();
            EngineContext.Create(app.Services);
            InstallDatabase(app.Services);
            AutoMapperConfiguration.Init(new MapperConfiguration(config =>
            {
                foreach (var profile in typeFinder.FindClassesOfType<IOrderedMapperProfile>().Select(t => (IOrderedMapperProfile)Activator.CreateInstance(t)).OrderBy(p => p.Order))
                    config.AddProfile((Profile)profile);
            }));
            RunInScope(app.Services, () =>
            {
                foreach (var task in typeFinder.FindClassesOfType<IStartupTask>().Select(t => (IStartupTask)Activator.CreateInstance(t)).OrderBy(t => t.Order))
                    task.Execute();
            });
            foreach (var startup in startups)
                startup.Configure(app);

            app.MapControllerRoute("areas", "{area:exists}/{controller}/{action}/{id?}");
            MapAdminPages(app, pluginService);
            return app;
        }

        /// <summary>
        /// Registers nopCommerce's services, the settings classes, then the plug-ins' registrars and event consumers
        /// </summary>
        private static void Register(ContainerBuilder container, ITypeFinder typeFinder, INopFileProvider fileProvider, IPluginService pluginService)
        {
            container.RegisterAssemblyTypes(typeof(BaseEntity).Assembly)
                .Where(t => t.GetInterfaces().Any(i => i.Name == "I" + t.Name)).AsImplementedInterfaces().AsSelf().InstancePerLifetimeScope();
            container.RegisterInstance(fileProvider).As<INopFileProvider>();
            container.RegisterInstance(pluginService).As<IPluginService>();
            container.RegisterInstance(typeFinder).As<ITypeFinder>();
            container.RegisterType<MemoryCacheManager>().As<ICacheManager>().SingleInstance();
            container.Register(c => c.Resolve<NopObjectContext>()).As<IDbContext>().InstancePerLifetimeScope();
            container.RegisterGeneric(typeof(EfRepository<>)).As(typeof(IRepository<>)).InstancePerLifetimeScope();
            foreach (var type in typeFinder.FindClassesOfType<ISettings>())
                container.RegisterComponent(RegistrationBuilder.ForDelegate(type, (c, p) => c.Resolve<ISettingService>().LoadSetting(type))
                    .As(type).InstancePerLifetimeScope().CreateRegistration());

            foreach (var registrar in typeFinder.FindClassesOfType<IDependencyRegistrar>().Select(t => (IDependencyRegistrar)Activator.CreateInstance(t)).OrderBy(r => r.Order))
                registrar.Register(container, typeFinder, new NopConfig());
            foreach (var consumer in typeFinder.FindClassesOfType<object>())
            {
                var consumes = consumer.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IConsumer<>)).ToArray();
                if (consumes.Any())
                    container.RegisterType(consumer).As(consumes).InstancePerLifetimeScope();
            }
        }

        /// <summary>
        /// Runs an action in a scope of its own, which EngineContext resolves from
        /// </summary>
        public static void RunInScope(IServiceProvider root, Action action)
        {
            using (var scope = root.CreateScope())
            {
                EngineContext.Current.TaskScope = scope.ServiceProvider;
                try
                {
                    action();
                }
                finally
                {
                    EngineContext.Current.TaskScope = null;
                }
            }
        }

        /// <summary>
        /// Creates the database and, when new, seeds what a fresh nopCommerce store has
        /// </summary>
        private static void InstallDatabase(IServiceProvider root)
        {
            RunInScope(root, () =>
            {
                if (!EngineContext.Current.Resolve<NopObjectContext>().Database.EnsureCreated())
                    return;

                // Seeds only one store, currency, language, country with one province, two
                // customer roles, one locale resource and five settings, while nopCommerce's own
                // installation also creates many more settings, resources, roles and optional
                // sample data.
                EngineContext.Current.Resolve<IRepository<Store>>().Insert(new Store { Name = "Your store name", Url = "http://localhost/" });
                var currency = new Currency { Name = "Euro", CurrencyCode = "EUR", Rate = 1, Published = true };
                EngineContext.Current.Resolve<IRepository<Currency>>().Insert(currency);
                var language = new Language { Name = "English", LanguageCulture = "en-US", Published = true };
                EngineContext.Current.Resolve<IRepository<Language>>().Insert(language);
                var country = new Country { Name = "France", TwoLetterIsoCode = "FR" };
                EngineContext.Current.Resolve<IRepository<Country>>().Insert(country);
                EngineContext.Current.Resolve<IRepository<StateProvince>>().Insert(new StateProvince { CountryId = country.Id, Name = "Paris", Abbreviation = "75" });
                foreach (var role in new[] { "Registered", "Guests" })
                    EngineContext.Current.Resolve<IRepository<CustomerRole>>().Insert(new CustomerRole { Name = role, SystemName = role, Active = true, IsSystemRole = true });
                EngineContext.Current.Resolve<IRepository<LocaleStringResource>>().Insert(new LocaleStringResource
                {
                    LanguageId = language.Id,
                    ResourceName = "admin.plugins.saved",
                    ResourceValue = "The plugin has been updated successfully."
                });

                var settingService = EngineContext.Current.Resolve<ISettingService>();
                settingService.SaveSetting(new CustomerSettings { DefaultPasswordFormat = PasswordFormat.Hashed, HashedPasswordFormat = "SHA512" });
                settingService.SaveSetting(new AddressSettings { StreetAddress2Enabled = true });
                settingService.SaveSetting(new CurrencySettings { PrimaryStoreCurrencyId = currency.Id });
                settingService.SaveSetting(new TaxSettings { TaxDisplayType = TaxDisplayType.IncludingTax });
                settingService.SaveSetting(new ShoppingCartSettings { RoundPricesDuringCalculation = true });
            });
        }

        /// <summary>
        /// Pages standing in for nopCommerce's own admin pages
        /// </summary>
        private static void MapAdminPages(WebApplication app, IPluginService pluginService)
        {
            // These endpoints check no permission, unlike nopCommerce's admin controllers, which
            // require a signed-in administrator allowed to manage plug-ins or orders.
            app.MapGet("/Admin/Plugin/List", () => pluginService.GetPluginDescriptors().Select(d => new
            {
                d.SystemName,
                d.FriendlyName,
                d.Version,
                d.Installed,
                ConfigurationUrl = d.Installed ? d.Instance<IPlugin>().GetConfigurationPageUrl() : null
            }));
            app.MapPost("/Admin/Plugin/Install", (string systemName) => SetInstalled(pluginService, systemName, true));
            app.MapPost("/Admin/Plugin/Uninstall", (string systemName) => SetInstalled(pluginService, systemName, false));

            app.MapGet("/Admin/Order/List", (IOrderService orderService) => orderService.SearchOrders().Select(o => new
            {
                o.Id,
                o.CustomOrderNumber,
                OrderStatus = o.OrderStatus.ToString(),
                PaymentStatus = o.PaymentStatus.ToString(),
                ShippingStatus = o.ShippingStatus.ToString(),
                o.OrderSubtotalInclTax,
                o.OrderSubtotalExclTax,
                o.OrderShippingInclTax,
                o.OrderShippingExclTax,
                o.OrderTax,
                o.OrderTotal,
                o.ShippingMethod,
                o.CreatedOnUtc,
                CustomerEmail = o.Customer.Email,
                BillingAddress = ToJson(o.BillingAddress),
                ShippingAddress = ToJson(o.ShippingAddress),
                Items = o.OrderItems.Select(i => new { i.ProductId, i.Product.Sku, i.Product.Name, i.Quantity, i.UnitPriceInclTax, i.UnitPriceExclTax, i.PriceInclTax, i.PriceExclTax }),
                Notes = o.OrderNotes.OrderBy(n => n.Id).Select(n => n.Note)
            }));
            // Ships every item at once and sets the status to Shipped directly; nopCommerce's
            // order processing Ship also adds an order note, can notify the customer, and sets
            // PartiallyShipped while items remain unshipped.
            app.MapPost("/Admin/Order/Ship", (int id, string trackingNumber, IOrderService orderService, IShipmentService shipmentService, IEventPublisher eventPublisher) =>
            {
                var order = orderService.GetOrderById(id);
                if (order == null)
                    return Microsoft.AspNetCore.Http.Results.NotFound();
                var shipment = new Shipment { OrderId = order.Id, TrackingNumber = trackingNumber, CreatedOnUtc = DateTime.UtcNow, ShippedDateUtc = DateTime.UtcNow };
                foreach (var item in order.OrderItems)
                    shipment.ShipmentItems.Add(new ShipmentItem { OrderItemId = item.Id, Quantity = item.Quantity });
                shipmentService.InsertShipment(shipment);
                order.ShippingStatus = ShippingStatus.Shipped;
                orderService.UpdateOrder(order);
                eventPublisher.Publish(new ShipmentSentEvent(shipment));
                return Microsoft.AspNetCore.Http.Results.Ok(new { ShipmentId = shipment.Id });
            });
            // Only sets Cancelled and publishes the event, whereas nopCommerce's CancelOrder also
            // adds an order note and returns the items' inventory.
            app.MapPost("/Admin/Order/Cancel", (int id, IOrderService orderService, IEventPublisher eventPublisher) =>
            {
                var order = orderService.GetOrderById(id);
                if (order == null)
                    return Microsoft.AspNetCore.Http.Results.NotFound();
                order.OrderStatus = OrderStatus.Cancelled;
                orderService.UpdateOrder(order);
                eventPublisher.Publish(new OrderCancelledEvent(order));
                return Microsoft.AspNetCore.Http.Results.Ok(new { order.Id });
            });
        }

        private static object ToJson(Address a) => a == null ? null : new
        {
            a.FirstName, a.LastName, a.Email, a.Company, a.Address1, a.Address2, a.ZipPostalCode, a.City,
            Country = a.Country?.Name, StateProvince = a.StateProvince?.Name, a.PhoneNumber
        };

        private static Microsoft.AspNetCore.Http.IResult SetInstalled(IPluginService pluginService, string systemName, bool install)
        {
            var descriptor = pluginService.GetPluginDescriptorBySystemName<IPlugin>(systemName);
            if (descriptor == null)
                return Microsoft.AspNetCore.Http.Results.NotFound();
            if (descriptor.Installed != install)
            {
                var plugin = descriptor.Instance<IPlugin>();
                if (install)
                    plugin.Install();
                else
                    plugin.Uninstall();
            }
            return Microsoft.AspNetCore.Http.Results.Ok(new { descriptor.SystemName, descriptor.Installed });
        }
    }

    /// <summary>
    /// Runs the enabled schedule tasks every Seconds, each run in a scope of its own
    /// </summary>
    public class TaskManager : BackgroundService
    {
        private readonly IServiceProvider _serviceProvider;

        public TaskManager(IServiceProvider serviceProvider)
        {
            this._serviceProvider = serviceProvider;
        }

        protected override async System.Threading.Tasks.Task ExecuteAsync(CancellationToken stoppingToken)
        {
            var started = DateTime.UtcNow;
            while (!stoppingToken.IsCancellationRequested)
            {
                await System.Threading.Tasks.Task.Delay(1000, stoppingToken).ContinueWith(t => { });
                if (stoppingToken.IsCancellationRequested)
                    break;
                Program.RunInScope(this._serviceProvider, () =>
                {
                    foreach (var scheduleTask in EngineContext.Current.Resolve<IScheduleTaskService>().GetAllTasks()
                        .Where(t => (t.LastStartUtc ?? started).AddSeconds(t.Seconds) <= DateTime.UtcNow))
                        new Task(scheduleTask).Execute();
                });
            }
        }
    }
}
