// Stand-in for the nopCommerce 4.20 services (Nop.Services.*) that the plug-in calls: each called member
// works on the store's database as nopCommerce does, in its plainest form.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Nop.Core;
using Nop.Core.Data;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Logging;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Core.Events;
using Nop.Core.Infrastructure;

namespace Nop.Services.Catalog
{
    public interface IProductService
    {
        void AdjustInventory(Product product, int quantityToChange, string attributesXml = "", string message = "");
    }

    public partial class ProductService : IProductService
    {
        private readonly IRepository<Product> _productRepository;
        private readonly IRepository<ProductAttributeCombination> _combinationRepository;

        public ProductService(IRepository<Product> productRepository, IRepository<ProductAttributeCombination> combinationRepository)
        {
            this._productRepository = productRepository;
            this._combinationRepository = combinationRepository;
        }

        /// <summary>
        /// Changes the stock of a product, or of its attribute combination when stock is managed by attributes
        /// </summary>
        public virtual void AdjustInventory(Product product, int quantityToChange, string attributesXml = "", string message = "")
        {
            if (product == null)
                throw new ArgumentNullException(nameof(product));

            // Only the stock count changes here and message is ignored; nopCommerce's
            // AdjustInventory also writes a stock quantity history entry with the message and
            // applies the product's LowStockActivity, such as unpublishing it, when stock falls
            // below its minimum.
            if (product.ManageInventoryMethod == ManageInventoryMethod.ManageStock)
            {
                product.StockQuantity += quantityToChange;
                this._productRepository.Update(product);
            }
            else if (product.ManageInventoryMethod == ManageInventoryMethod.ManageStockByAttributes)
            {
                // The combination must have exactly the same XML string; nopCommerce compares the
                // parsed attributes, so XML listing the same choices in another order or layout
                // finds no combination here and the stock is left unchanged.
                var combination = this._combinationRepository.Table.FirstOrDefault(c => c.ProductId == product.Id && c.AttributesXml == attributesXml);
                if (combination == null)
                    return;
                combination.StockQuantity += quantityToChange;
                this._combinationRepository.Update(combination);
            }
        }
    }

    /// <summary>
    /// Product attribute service; the plug-in only extends it (ProductAttributeServiceExtensions)
    /// </summary>
    public interface IProductAttributeService
    {
    }

    public partial class ProductAttributeService : IProductAttributeService
    {
    }

    public interface IPriceCalculationService
    {
        decimal RoundPrice(decimal value);
    }

    public partial class PriceCalculationService : IPriceCalculationService
    {
        public virtual decimal RoundPrice(decimal value)
        {
            // Rounds to two places with Math.Round's default to-even rule whatever the currency
            // (2.345 gives 2.34, 2.355 gives 2.36); nopCommerce rounds by the rounding type of the
            // working currency.
            return Math.Round(value, 2);
        }
    }

    public interface IProductAttributeFormatter
    {
        string FormatAttributes(Product product, string attributesXml, Customer customer, string separator = "<br />",
            bool htmlEncode = true, bool renderPrices = true, bool renderProductAttributes = true,
            bool renderGiftCardAttributes = true, bool allowHyperlinks = true);
    }

    public partial class ProductAttributeFormatter : IProductAttributeFormatter
    {
        /// <summary>
        /// Formats the attributes of an attributes XML as "attribute: values" lines
        /// </summary>
        public virtual string FormatAttributes(Product product, string attributesXml, Customer customer, string separator = "<br />",
            bool htmlEncode = true, bool renderPrices = true, bool renderProductAttributes = true,
            bool renderGiftCardAttributes = true, bool allowHyperlinks = true)
        {
            if (string.IsNullOrEmpty(attributesXml) || !renderProductAttributes)
                return string.Empty;

            // Each line is the raw ID of a ProductAttribute element and the raw text of its Value
            // descendants, so an attribute with ID 3 holding a Value of 7 gives "3: 7";
            // nopCommerce shows attribute and value names and can add prices, gift card lines and
            // links, while here renderPrices, renderGiftCardAttributes and allowHyperlinks are not
            // used.
            var lines = XDocument.Parse(attributesXml).Descendants("ProductAttribute")
                .Select(a => $"{a.Attribute("ID")?.Value}: {string.Join(", ", a.Descendants("Value").Select(v => v.Value))}")
                .Select(line => htmlEncode ? WebUtility.HtmlEncode(line) : line);
            return string.Join(separator, lines);
        }
    }
}

namespace Nop.Services.Common
{
    public interface IAddressService
    {
        void InsertAddress(Address address);
    }

    public partial class AddressService : IAddressService
    {
        private readonly IRepository<Address> _addressRepository;

        public AddressService(IRepository<Address> addressRepository)
        {
            this._addressRepository = addressRepository;
        }

        public virtual void InsertAddress(Address address)
        {
            // Inserts as given and publishes no EntityInserted event, as with every write in these
            // services; nopCommerce's InsertAddress also turns a CountryId or StateProvinceId of 0
            // into null and publishes the event.
            address.CreatedOnUtc = DateTime.UtcNow;
            this._addressRepository.Insert(address);
        }
    }

    public interface IGenericAttributeService
    {
        void SaveAttribute<TPropType>(BaseEntity entity, string key, TPropType value, int storeId = 0);
    }

    public partial class GenericAttributeService : IGenericAttributeService
    {
        private readonly IRepository<GenericAttribute> _genericAttributeRepository;

        public GenericAttributeService(IRepository<GenericAttribute> genericAttributeRepository)
        {
            this._genericAttributeRepository = genericAttributeRepository;
        }

        public virtual void SaveAttribute<TPropType>(BaseEntity entity, string key, TPropType value, int storeId = 0)
        {
            // An entity loaded through the lazy-loading proxies has a proxy type whose Name
            // differs from the entity's (CustomerProxy rather than Customer), so its attributes
            // land under another key group; nopCommerce takes the name of the unproxied type.
            var keyGroup = entity.GetType().Name;
            var attribute = this._genericAttributeRepository.Table.FirstOrDefault(a =>
                a.EntityId == entity.Id && a.KeyGroup == keyGroup && a.Key == key && a.StoreId == storeId);
            var valueStr = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            // A null value is stored as an empty string and a blank one as given; nopCommerce
            // deletes an existing attribute when the value converts to empty or whitespace, and
            // inserts nothing in that case.
            if (attribute != null)
            {
                attribute.Value = valueStr;
                this._genericAttributeRepository.Update(attribute);
                return;
            }
            this._genericAttributeRepository.Insert(new GenericAttribute { EntityId = entity.Id, KeyGroup = keyGroup, Key = key, Value = valueStr, StoreId = storeId });
        }
    }

    /// <summary>
    /// Marks a plug-in of the "Misc" group
    /// </summary>
    public interface IMiscPlugin : Plugins.IPlugin
    {
    }
}

namespace Nop.Services.Customers
{
    public static class NopCustomerDefaults
    {
        public static string RegisteredRoleName => "Registered";
        public static string GuestsRoleName => "Guests";
    }

    public interface ICustomerService
    {
        Customer GetCustomerById(int customerId);
        Customer GetCustomerByEmail(string email);
        void InsertCustomer(Customer customer);
        void UpdateCustomer(Customer customer);
        void InsertCustomerPassword(CustomerPassword customerPassword);
        CustomerRole GetCustomerRoleBySystemName(string systemName);
        void InsertCustomerRole(CustomerRole customerRole);
    }

    public partial class CustomerService : ICustomerService
    {
        private readonly IRepository<Customer> _customerRepository;
        private readonly IRepository<CustomerPassword> _customerPasswordRepository;
        private readonly IRepository<CustomerRole> _customerRoleRepository;

        public CustomerService(IRepository<Customer> customerRepository, IRepository<CustomerPassword> customerPasswordRepository,
            IRepository<CustomerRole> customerRoleRepository)
        {
            this._customerRepository = customerRepository;
            this._customerPasswordRepository = customerPasswordRepository;
            this._customerRoleRepository = customerRoleRepository;
        }

        public virtual Customer GetCustomerById(int customerId)
        {
            return customerId == 0 ? null : this._customerRepository.GetById(customerId);
        }

        public virtual Customer GetCustomerByEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return null;
            return this._customerRepository.Table.OrderBy(c => c.Id).FirstOrDefault(c => c.Email == email);
        }

        public virtual void InsertCustomer(Customer customer) => this._customerRepository.Insert(customer);

        public virtual void UpdateCustomer(Customer customer) => this._customerRepository.Update(customer);

        public virtual void InsertCustomerPassword(CustomerPassword customerPassword) => this._customerPasswordRepository.Insert(customerPassword);

        public virtual CustomerRole GetCustomerRoleBySystemName(string systemName)
        {
            return this._customerRoleRepository.Table.OrderBy(r => r.Id).FirstOrDefault(r => r.SystemName == systemName);
        }

        public virtual void InsertCustomerRole(CustomerRole customerRole) => this._customerRoleRepository.Insert(customerRole);
    }
}

namespace Nop.Services.Directory
{
    public interface ICountryService
    {
        Country GetCountryByTwoLetterIsoCode(string twoLetterIsoCode);
    }

    public partial class CountryService : ICountryService
    {
        private readonly IRepository<Country> _countryRepository;

        public CountryService(IRepository<Country> countryRepository)
        {
            this._countryRepository = countryRepository;
        }

        public virtual Country GetCountryByTwoLetterIsoCode(string twoLetterIsoCode)
        {
            var code = (twoLetterIsoCode ?? "").Trim().ToUpperInvariant();
            return this._countryRepository.Table.FirstOrDefault(c => c.TwoLetterIsoCode == code);
        }
    }

    public interface IStateProvinceService
    {
        IList<StateProvince> GetStateProvincesByCountryId(int countryId);
    }

    public partial class StateProvinceService : IStateProvinceService
    {
        private readonly IRepository<StateProvince> _stateProvinceRepository;

        public StateProvinceService(IRepository<StateProvince> stateProvinceRepository)
        {
            this._stateProvinceRepository = stateProvinceRepository;
        }

        public virtual IList<StateProvince> GetStateProvincesByCountryId(int countryId)
        {
            return this._stateProvinceRepository.Table.Where(s => s.CountryId == countryId).OrderBy(s => s.Name).ToList();
        }
    }

    public interface ICurrencyService
    {
        Currency GetCurrencyById(int currencyId, bool loadCacheableCopy = true);
        Currency GetCurrencyByCode(string currencyCode, bool loadCacheableCopy = true);
        IList<Currency> GetAllCurrencies(bool showHidden = false, int storeId = 0, bool loadCacheableCopy = true);
    }

    public partial class CurrencyService : ICurrencyService
    {
        private readonly IRepository<Currency> _currencyRepository;

        public CurrencyService(IRepository<Currency> currencyRepository)
        {
            this._currencyRepository = currencyRepository;
        }

        public virtual Currency GetCurrencyById(int currencyId, bool loadCacheableCopy = true) => this._currencyRepository.GetById(currencyId);

        public virtual Currency GetCurrencyByCode(string currencyCode, bool loadCacheableCopy = true)
        {
            return this._currencyRepository.Table.FirstOrDefault(c => c.CurrencyCode == currencyCode);
        }

        /// <summary>
        /// Gets the currencies (a single-store host maps every currency to its store)
        /// </summary>
        public virtual IList<Currency> GetAllCurrencies(bool showHidden = false, int storeId = 0, bool loadCacheableCopy = true)
        {
            return this._currencyRepository.Table.Where(c => showHidden || c.Published).OrderBy(c => c.Id).ToList();
        }
    }
}

namespace Nop.Services.Events
{
    public interface IConsumer<T>
    {
        void HandleEvent(T eventMessage);
    }

    public interface IEventPublisher
    {
        void Publish<TEvent>(TEvent @event);
    }

    public partial class EventPublisher : IEventPublisher
    {
        /// <summary>
        /// Hands the event to every registered consumer; a failing consumer is logged
        /// </summary>
        public virtual void Publish<TEvent>(TEvent @event)
        {
            foreach (var consumer in EngineContext.Current.ResolveAll<IConsumer<TEvent>>())
            {
                try
                {
                    consumer.HandleEvent(@event);
                }
                catch (Exception exception)
                {
                    EngineContext.Current.Resolve<Logging.ILogger>().Error(exception.Message, exception);
                }
            }
        }
    }

    public static class EventPublisherExtensions
    {
        public static void EntityInserted<T>(this IEventPublisher eventPublisher, T entity) where T : BaseEntity
        {
            eventPublisher.Publish(new EntityInsertedEvent<T>(entity));
        }

        public static void EntityDeleted<T>(this IEventPublisher eventPublisher, T entity) where T : BaseEntity
        {
            eventPublisher.Publish(new EntityDeletedEvent<T>(entity));
        }
    }
}

namespace Nop.Services.Localization
{
    public interface ILanguageService
    {
        IList<Language> GetAllLanguages(bool showHidden = false, int storeId = 0);
    }

    public partial class LanguageService : ILanguageService
    {
        private readonly IRepository<Language> _languageRepository;

        public LanguageService(IRepository<Language> languageRepository)
        {
            this._languageRepository = languageRepository;
        }

        /// <summary>
        /// Gets the languages (a single-store host maps every language to its store)
        /// </summary>
        public virtual IList<Language> GetAllLanguages(bool showHidden = false, int storeId = 0)
        {
            return this._languageRepository.Table.Where(l => showHidden || l.Published).OrderBy(l => l.Id).ToList();
        }
    }

    public interface ILocalizationService
    {
        string GetResource(string resourceKey);
        void ImportResourcesFromXml(Language language, string xml, bool updateExistingResources = true);
    }

    public partial class LocalizationService : ILocalizationService
    {
        private readonly IRepository<LocaleStringResource> _lsrRepository;
        private readonly ILanguageService _languageService;

        public LocalizationService(IRepository<LocaleStringResource> lsrRepository, ILanguageService languageService)
        {
            this._lsrRepository = lsrRepository;
            this._languageService = languageService;
        }

        /// <summary>
        /// Gets a resource of the working language (the store's first language); the key when there is none
        /// </summary>
        public virtual string GetResource(string resourceKey)
        {
            var language = this._languageService.GetAllLanguages().FirstOrDefault();
            var key = (resourceKey ?? "").Trim().ToLowerInvariant();
            var resource = this._lsrRepository.Table.FirstOrDefault(r => r.LanguageId == language.Id && r.ResourceName == key);
            return resource?.ResourceValue ?? resourceKey;
        }

        /// <summary>
        /// Imports resources from XML ("Language/LocaleResource[@Name]/Value")
        /// </summary>
        public virtual void ImportResourcesFromXml(Language language, string xml, bool updateExistingResources = true)
        {
            foreach (var element in XDocument.Parse(xml).Descendants("LocaleResource"))
            {
                var name = element.Attribute("Name").Value.Trim().ToLowerInvariant();
                var value = element.Element("Value")?.Value ?? "";
                var resource = this._lsrRepository.Table.FirstOrDefault(r => r.LanguageId == language.Id && r.ResourceName == name);
                if (resource == null)
                    this._lsrRepository.Insert(new LocaleStringResource { LanguageId = language.Id, ResourceName = name, ResourceValue = value });
                else if (updateExistingResources)
                {
                    resource.ResourceValue = value;
                    this._lsrRepository.Update(resource);
                }
            }
        }
    }
}

namespace Nop.Services.Logging
{
    public interface ILogger
    {
        void Error(string message, Exception exception = null);
    }

    public partial class Logger : ILogger
    {
        private readonly IRepository<Log> _logRepository;

        public Logger(IRepository<Log> logRepository)
        {
            this._logRepository = logRepository;
        }

        public virtual void Error(string message, Exception exception = null)
        {
            this._logRepository.Insert(new Log { ShortMessage = message, FullMessage = exception?.ToString() ?? "", CreatedOnUtc = DateTime.UtcNow });
        }
    }
}

namespace Nop.Services.Messages
{
    public enum NotifyType { Success, Error }

    public class NotifyData
    {
        public NotifyType Type { get; set; }
        public string Message { get; set; }
    }

    public interface INotificationService
    {
        void SuccessNotification(string message, bool encode = true);
        void ErrorNotification(string message, bool encode = true);
    }

    /// <summary>
    /// Keeps notifications in TempData ("nop.notifications") for the page, whose layout shows them
    /// </summary>
    public partial class NotificationService : INotificationService
    {
        public const string NotificationListKey = "nop.notifications";

        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly ITempDataDictionaryFactory _tempDataDictionaryFactory;

        public NotificationService(IHttpContextAccessor httpContextAccessor, ITempDataDictionaryFactory tempDataDictionaryFactory)
        {
            this._httpContextAccessor = httpContextAccessor;
            this._tempDataDictionaryFactory = tempDataDictionaryFactory;
        }

        protected virtual void PrepareTempData(NotifyType type, string message, bool encode)
        {
            var tempData = this._tempDataDictionaryFactory.GetTempData(this._httpContextAccessor.HttpContext);
            var messages = tempData.Peek(NotificationListKey) is string json
                ? JsonSerializer.Deserialize<List<NotifyData>>(json) : new List<NotifyData>();
            messages.Add(new NotifyData { Type = type, Message = encode ? WebUtility.HtmlEncode(message) : message });
            tempData[NotificationListKey] = JsonSerializer.Serialize(messages);
        }

        public virtual void SuccessNotification(string message, bool encode = true) => this.PrepareTempData(NotifyType.Success, message, encode);

        public virtual void ErrorNotification(string message, bool encode = true) => this.PrepareTempData(NotifyType.Error, message, encode);
    }
}

namespace Nop.Services.Orders
{
    public interface IOrderService
    {
        Order GetOrderById(int orderId);
        IList<Order> SearchOrders(int storeId = 0, int vendorId = 0, int customerId = 0, int productId = 0, int affiliateId = 0,
            int warehouseId = 0, int billingCountryId = 0, string paymentMethodSystemName = null,
            DateTime? createdFromUtc = null, DateTime? createdToUtc = null,
            List<int> osIds = null, List<int> psIds = null, List<int> ssIds = null, string billingPhone = null,
            string billingEmail = null, string billingLastName = "", string orderNotes = null,
            int pageIndex = 0, int pageSize = int.MaxValue, bool getOnlyTotalCount = false);
        void InsertOrder(Order order);
        void UpdateOrder(Order order);
    }

    public partial class OrderService : IOrderService
    {
        private readonly IRepository<Order> _orderRepository;

        public OrderService(IRepository<Order> orderRepository)
        {
            this._orderRepository = orderRepository;
        }

        public virtual Order GetOrderById(int orderId) => orderId == 0 ? null : this._orderRepository.GetById(orderId);

        /// <summary>
        /// Searches orders by the filters the plug-in and the host use (store, customer, dates, statuses, notes)
        /// </summary>
        public virtual IList<Order> SearchOrders(int storeId = 0, int vendorId = 0, int customerId = 0, int productId = 0, int affiliateId = 0,
            int warehouseId = 0, int billingCountryId = 0, string paymentMethodSystemName = null,
            DateTime? createdFromUtc = null, DateTime? createdToUtc = null,
            List<int> osIds = null, List<int> psIds = null, List<int> ssIds = null, string billingPhone = null,
            string billingEmail = null, string billingLastName = "", string orderNotes = null,
            int pageIndex = 0, int pageSize = int.MaxValue, bool getOnlyTotalCount = false)
        {
            // Only store, customer, creation dates, the three status lists, note text and paging
            // filter here; the other filters and getOnlyTotalCount are ignored, and a plain list
            // comes back where nopCommerce returns a paged list that also carries the total count.
            var query = this._orderRepository.Table;
            if (storeId > 0)
                query = query.Where(o => o.StoreId == storeId);
            if (customerId > 0)
                query = query.Where(o => o.CustomerId == customerId);
            if (createdFromUtc.HasValue)
                query = query.Where(o => createdFromUtc.Value <= o.CreatedOnUtc);
            if (createdToUtc.HasValue)
                query = query.Where(o => createdToUtc.Value >= o.CreatedOnUtc);
            if (osIds != null && osIds.Any())
                query = query.Where(o => osIds.Contains((int)o.OrderStatus));
            if (psIds != null && psIds.Any())
                query = query.Where(o => psIds.Contains((int)o.PaymentStatus));
            if (ssIds != null && ssIds.Any())
                query = query.Where(o => ssIds.Contains((int)o.ShippingStatus));
            if (!string.IsNullOrEmpty(orderNotes))
                query = query.Where(o => o.OrderNotes.Any(n => n.Note.Contains(orderNotes)));
            return query.OrderByDescending(o => o.CreatedOnUtc).Skip(pageIndex * pageSize).Take(pageSize).ToList();
        }

        public virtual void InsertOrder(Order order) => this._orderRepository.Insert(order);

        public virtual void UpdateOrder(Order order) => this._orderRepository.Update(order);
    }

    public interface ICustomNumberFormatter
    {
        string GenerateOrderCustomNumber(Order order);
    }

    public partial class CustomNumberFormatter : ICustomNumberFormatter
    {
        /// <summary>
        /// Custom order number by nopCommerce's default mask "{ID}"
        /// </summary>
        public virtual string GenerateOrderCustomNumber(Order order)
        {
            return order.Id.ToString();
        }
    }
}

namespace Nop.Services.Security
{
    public class PermissionRecord
    {
        public string SystemName { get; set; }
    }

    public static class StandardPermissionProvider
    {
        public static readonly PermissionRecord ManageSettings = new PermissionRecord { SystemName = "ManageSettings" };
    }

    public interface IPermissionService
    {
        bool Authorize(PermissionRecord permission);
    }

    public partial class PermissionService : IPermissionService
    {
        /// <summary>
        /// The host's signed-in user is the store administrator, who holds every permission
        /// </summary>
        public virtual bool Authorize(PermissionRecord permission)
        {
            return permission != null;
        }
    }

    public interface IEncryptionService
    {
        string CreateSaltKey(int size);
        string CreatePasswordHash(string password, string saltkey, string passwordFormat);
        string EncryptText(string plainText, string encryptionPrivateKey = "");
    }

    public partial class EncryptionService : IEncryptionService
    {
        public virtual string CreateSaltKey(int size)
        {
            return Convert.ToBase64String(RandomNumberGenerator.GetBytes(size));
        }

        public virtual string CreatePasswordHash(string password, string saltkey, string passwordFormat)
        {
            var hash = CryptographicOperations.HashData(new HashAlgorithmName(passwordFormat), Encoding.UTF8.GetBytes(password + saltkey));
            return Convert.ToHexString(hash);
        }

        public virtual string EncryptText(string plainText, string encryptionPrivateKey = "")
        {
            using (var aes = Aes.Create())
            {
                // Encrypts with AES in CBC mode under a SHA-256 hash of the key string, where
                // nopCommerce uses TripleDES on the key's characters and falls back to the store's
                // encryption key setting when none is given, so the two give different output for
                // the same text.
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(encryptionPrivateKey ?? ""));
                return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), new byte[16]));
            }
        }
    }
}

namespace Nop.Services.Shipping
{
    public interface IShipmentTracker
    {
        string GetUrl(string trackingNumber);
    }

    public interface IShipmentService
    {
        IList<Shipment> GetShipmentsByIds(int[] shipmentIds);
        IShipmentTracker GetShipmentTracker(Shipment shipment);
        void InsertShipment(Shipment shipment);
    }

    public partial class ShipmentService : IShipmentService
    {
        private readonly IRepository<Shipment> _shipmentRepository;

        public ShipmentService(IRepository<Shipment> shipmentRepository)
        {
            this._shipmentRepository = shipmentRepository;
        }

        public virtual IList<Shipment> GetShipmentsByIds(int[] shipmentIds)
        {
            if (shipmentIds == null || shipmentIds.Length == 0)
                return new List<Shipment>();
            // Shipments come in the database's order; nopCommerce returns them in the order of
            // shipmentIds and repeats one whose id is listed twice, which here appears once.
            return this._shipmentRepository.Table.Where(s => shipmentIds.Contains(s.Id)).ToList();
        }

        /// <summary>
        /// The tracker comes from the shipping plug-in of the order's shipping method; this host loads no shipping plug-in
        /// </summary>
        public virtual IShipmentTracker GetShipmentTracker(Shipment shipment)
        {
            return null;
        }

        public virtual void InsertShipment(Shipment shipment) => this._shipmentRepository.Insert(shipment);
    }

    /// <summary>
    /// Shipping service; the plug-in takes it but calls none of it
    /// </summary>
    public interface IShippingService
    {
    }

    public partial class ShippingService : IShippingService
    {
    }
}

namespace Nop.Services.Stores
{
    public interface IStoreService
    {
        IList<Store> GetAllStores(bool loadCacheableCopy = true);
    }

    public partial class StoreService : IStoreService
    {
        private readonly IRepository<Store> _storeRepository;

        public StoreService(IRepository<Store> storeRepository)
        {
            this._storeRepository = storeRepository;
        }

        public virtual IList<Store> GetAllStores(bool loadCacheableCopy = true)
        {
            return this._storeRepository.Table.OrderBy(s => s.Id).ToList();
        }
    }
}
