// Stand-in for nopCommerce 4.20's domain entities, enums, events and settings (Nop.Core.Domain.*) that the
// plug-in touches. Navigation properties are virtual so that EF Core's lazy-loading proxies fill them.
using System;
using System.Collections.Generic;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Tax;

namespace Nop.Core.Domain.Catalog
{
    public enum ProductType { SimpleProduct = 5, GroupedProduct = 10 }

    public enum LowStockActivity { Nothing = 0, DisableBuyButton = 1, Unpublish = 2 }

    public enum ManageInventoryMethod { DontManageStock = 0, ManageStock = 1, ManageStockByAttributes = 2 }

    public partial class Product : BaseEntity
    {
        public ProductType ProductType { get; set; }
        public string Name { get; set; }
        public string Sku { get; set; }
        public string ManufacturerPartNumber { get; set; }
        public string Gtin { get; set; }
        public bool IsShipEnabled { get; set; }
        public ManageInventoryMethod ManageInventoryMethod { get; set; }
        public int StockQuantity { get; set; }
        public LowStockActivity LowStockActivity { get; set; }
        public decimal Price { get; set; }
        public decimal ProductCost { get; set; }
        public decimal Weight { get; set; }
        public bool Published { get; set; }
        public bool Deleted { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public DateTime UpdatedOnUtc { get; set; }
    }

    public partial class ProductAttributeCombination : BaseEntity
    {
        public int ProductId { get; set; }
        public string AttributesXml { get; set; }
        public int StockQuantity { get; set; }
        public string Sku { get; set; }
        public string ManufacturerPartNumber { get; set; }
        public string Gtin { get; set; }
        public virtual Product Product { get; set; }
    }
}

namespace Nop.Core.Domain.Common
{
    public partial class Address : BaseEntity
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Company { get; set; }
        public int? CountryId { get; set; }
        public int? StateProvinceId { get; set; }
        public string City { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string ZipPostalCode { get; set; }
        public string PhoneNumber { get; set; }
        public string FaxNumber { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public virtual Country Country { get; set; }
        public virtual StateProvince StateProvince { get; set; }
    }

    public partial class GenericAttribute : BaseEntity
    {
        public int EntityId { get; set; }
        public string KeyGroup { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
        public int StoreId { get; set; }
    }

    public class AddressSettings : ISettings
    {
        public bool StreetAddress2Enabled { get; set; }
    }
}

namespace Nop.Core.Domain.Configuration
{
    public partial class Setting : BaseEntity
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public int StoreId { get; set; }
    }
}

namespace Nop.Core.Domain.Customers
{
    public enum PasswordFormat { Clear = 0, Hashed = 1, Encrypted = 2 }

    public partial class Customer : BaseEntity
    {
        private ICollection<CustomerRole> _customerRoles;
        private ICollection<Address> _addresses;

        public Guid CustomerGuid { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
        public string AdminComment { get; set; }
        public bool IsTaxExempt { get; set; }
        public int VendorId { get; set; }
        public bool Active { get; set; }
        public bool Deleted { get; set; }
        public int RegisteredInStoreId { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public DateTime LastActivityDateUtc { get; set; }

        /// <summary>
        /// Here the roles, like Addresses below, are a directly mapped many-to-many collection, so
        /// adding to it and saving the customer stores the link; in nopCommerce 4.20 both lists are
        /// read out of role- and address-mapping entity collections, and links are added as mapping
        /// entities instead.
        /// </summary>
        public virtual ICollection<CustomerRole> CustomerRoles
        {
            get => this._customerRoles ?? (this._customerRoles = new List<CustomerRole>());
            protected set => this._customerRoles = value;
        }

        public virtual ICollection<Address> Addresses
        {
            get => this._addresses ?? (this._addresses = new List<Address>());
            protected set => this._addresses = value;
        }
    }

    public partial class CustomerRole : BaseEntity
    {
        public string Name { get; set; }
        public bool Active { get; set; }
        public bool IsSystemRole { get; set; }
        public string SystemName { get; set; }
    }

    public partial class CustomerPassword : BaseEntity
    {
        public int CustomerId { get; set; }
        public string Password { get; set; }
        public PasswordFormat PasswordFormat { get; set; }
        public string PasswordSalt { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public virtual Customer Customer { get; set; }
    }

    public class CustomerSettings : ISettings
    {
        public PasswordFormat DefaultPasswordFormat { get; set; }
        public string HashedPasswordFormat { get; set; }
    }
}

namespace Nop.Core.Domain.Directory
{
    public partial class Country : BaseEntity
    {
        public string Name { get; set; }
        public string TwoLetterIsoCode { get; set; }
    }

    public partial class StateProvince : BaseEntity
    {
        public int CountryId { get; set; }
        public string Name { get; set; }
        public string Abbreviation { get; set; }
    }

    public partial class Currency : BaseEntity
    {
        public string Name { get; set; }
        public string CurrencyCode { get; set; }
        public decimal Rate { get; set; }
        public bool Published { get; set; }
    }

    public class CurrencySettings : ISettings
    {
        public int PrimaryStoreCurrencyId { get; set; }
    }
}

namespace Nop.Core.Domain.Localization
{
    public partial class Language : BaseEntity
    {
        public string Name { get; set; }
        public string LanguageCulture { get; set; }
        public bool Published { get; set; }
    }

    public partial class LocaleStringResource : BaseEntity
    {
        public int LanguageId { get; set; }
        public string ResourceName { get; set; }
        public string ResourceValue { get; set; }
    }
}

namespace Nop.Core.Domain.Logging
{
    public partial class Log : BaseEntity
    {
        public string ShortMessage { get; set; }
        public string FullMessage { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }
}

namespace Nop.Core.Domain.Orders
{
    public enum OrderStatus { Pending = 10, Processing = 20, Complete = 30, Cancelled = 40 }

    public partial class Order : BaseEntity
    {
        private ICollection<OrderItem> _orderItems;
        private ICollection<OrderNote> _orderNotes;

        public Guid OrderGuid { get; set; }
        public string CustomOrderNumber { get; set; }
        public int StoreId { get; set; }
        public int CustomerId { get; set; }
        public int BillingAddressId { get; set; }
        public int? ShippingAddressId { get; set; }
        public bool PickupInStore { get; set; }
        public OrderStatus OrderStatus { get; set; }
        public ShippingStatus ShippingStatus { get; set; }
        public PaymentStatus PaymentStatus { get; set; }
        public string PaymentMethodSystemName { get; set; }
        public string CustomerCurrencyCode { get; set; }
        public decimal CurrencyRate { get; set; }
        public TaxDisplayType CustomerTaxDisplayType { get; set; }
        public string VatNumber { get; set; }
        public decimal OrderSubtotalInclTax { get; set; }
        public decimal OrderSubtotalExclTax { get; set; }
        public decimal OrderSubTotalDiscountInclTax { get; set; }
        public decimal OrderSubTotalDiscountExclTax { get; set; }
        public decimal OrderShippingInclTax { get; set; }
        public decimal OrderShippingExclTax { get; set; }
        public decimal PaymentMethodAdditionalFeeInclTax { get; set; }
        public decimal PaymentMethodAdditionalFeeExclTax { get; set; }
        public string TaxRates { get; set; }
        public decimal OrderTax { get; set; }
        public decimal OrderDiscount { get; set; }
        public decimal OrderTotal { get; set; }
        public decimal RefundedAmount { get; set; }
        public string CheckoutAttributeDescription { get; set; }
        public string CheckoutAttributesXml { get; set; }
        public int CustomerLanguageId { get; set; }
        public int AffiliateId { get; set; }
        public string CustomerIp { get; set; }
        public bool AllowStoringCreditCardNumber { get; set; }
        public string CardType { get; set; }
        public string CardName { get; set; }
        public string CardNumber { get; set; }
        public string MaskedCreditCardNumber { get; set; }
        public string CardCvv2 { get; set; }
        public string CardExpirationMonth { get; set; }
        public string CardExpirationYear { get; set; }
        public DateTime? PaidDateUtc { get; set; }
        public string ShippingMethod { get; set; }
        public string ShippingRateComputationMethodSystemName { get; set; }
        public string CustomValuesXml { get; set; }
        public DateTime CreatedOnUtc { get; set; }

        public virtual Customer Customer { get; set; }
        public virtual Address BillingAddress { get; set; }
        public virtual Address ShippingAddress { get; set; }

        public virtual ICollection<OrderItem> OrderItems
        {
            get => this._orderItems ?? (this._orderItems = new List<OrderItem>());
            protected set => this._orderItems = value;
        }

        public virtual ICollection<OrderNote> OrderNotes
        {
            get => this._orderNotes ?? (this._orderNotes = new List<OrderNote>());
            protected set => this._orderNotes = value;
        }
    }

    public partial class OrderItem : BaseEntity
    {
        public Guid OrderItemGuid { get; set; }
        public int OrderId { get; set; }
        public int ProductId { get; set; }
        public int Quantity { get; set; }
        public decimal UnitPriceInclTax { get; set; }
        public decimal UnitPriceExclTax { get; set; }
        public decimal PriceInclTax { get; set; }
        public decimal PriceExclTax { get; set; }
        public decimal DiscountAmountInclTax { get; set; }
        public decimal DiscountAmountExclTax { get; set; }
        public decimal OriginalProductCost { get; set; }
        public string AttributeDescription { get; set; }
        public string AttributesXml { get; set; }
        public int DownloadCount { get; set; }
        public bool IsDownloadActivated { get; set; }
        public int? LicenseDownloadId { get; set; }
        public decimal? ItemWeight { get; set; }
        public DateTime? RentalStartDateUtc { get; set; }
        public DateTime? RentalEndDateUtc { get; set; }
        public virtual Order Order { get; set; }
        public virtual Product Product { get; set; }
    }

    public partial class OrderNote : BaseEntity
    {
        public int OrderId { get; set; }
        public string Note { get; set; }
        public bool DisplayToCustomer { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public virtual Order Order { get; set; }
    }

    public class OrderCancelledEvent
    {
        public OrderCancelledEvent(Order order)
        {
            this.Order = order;
        }

        public Order Order { get; }
    }

    /// <summary>
    /// Carries only the order; nopCommerce's OrderRefundedEvent also takes and exposes the refunded
    /// amount.
    /// </summary>
    public class OrderRefundedEvent
    {
        public OrderRefundedEvent(Order order)
        {
            this.Order = order;
        }

        public Order Order { get; }
    }

    public class ShoppingCartSettings : ISettings
    {
        public bool RoundPricesDuringCalculation { get; set; }
    }
}

namespace Nop.Core.Domain.Payments
{
    public enum PaymentStatus { Pending = 10, Authorized = 20, Paid = 30, PartiallyRefunded = 35, Refunded = 40, Voided = 50 }
}

namespace Nop.Core.Domain.Shipping
{
    public enum ShippingStatus { ShippingNotRequired = 10, NotYetShipped = 20, PartiallyShipped = 25, Shipped = 30, Delivered = 40 }

    public partial class Shipment : BaseEntity
    {
        private ICollection<ShipmentItem> _shipmentItems;

        public int OrderId { get; set; }
        public string TrackingNumber { get; set; }
        public DateTime? ShippedDateUtc { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public virtual Orders.Order Order { get; set; }

        public virtual ICollection<ShipmentItem> ShipmentItems
        {
            get => this._shipmentItems ?? (this._shipmentItems = new List<ShipmentItem>());
            protected set => this._shipmentItems = value;
        }
    }

    public partial class ShipmentItem : BaseEntity
    {
        public int ShipmentId { get; set; }
        public int OrderItemId { get; set; }
        public int Quantity { get; set; }
    }

    public class ShipmentSentEvent
    {
        public ShipmentSentEvent(Shipment shipment)
        {
            this.Shipment = shipment;
        }

        public Shipment Shipment { get; }
    }
}

namespace Nop.Core.Domain.Stores
{
    public partial class Store : BaseEntity
    {
        public string Name { get; set; }
        public string Url { get; set; }
    }
}

namespace Nop.Core.Domain.Tasks
{
    public partial class ScheduleTask : BaseEntity
    {
        public string Name { get; set; }
        public int Seconds { get; set; }
        public string Type { get; set; }
        public bool Enabled { get; set; }
        public bool StopOnError { get; set; }
        public DateTime? LastStartUtc { get; set; }
        public DateTime? LastEndUtc { get; set; }
        public DateTime? LastSuccessUtc { get; set; }
    }
}

namespace Nop.Core.Domain.Tax
{
    public enum TaxDisplayType { IncludingTax = 0, ExcludingTax = 10 }

    public class TaxSettings : ISettings
    {
        public TaxDisplayType TaxDisplayType { get; set; }
    }
}

namespace Nop.Core.Events
{
    public class EntityInsertedEvent<T> where T : BaseEntity
    {
        public EntityInsertedEvent(T entity)
        {
            this.Entity = entity;
        }

        public T Entity { get; }
    }

    public class EntityDeletedEvent<T> where T : BaseEntity
    {
        public EntityDeletedEvent(T entity)
        {
            this.Entity = entity;
        }

        public T Entity { get; }
    }
}
