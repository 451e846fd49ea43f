/*
 * Keeps a nop store in step with the marketplace. Sync walks every store and, for each one,
 * imports recent marketplace orders as nop orders. It then sends an accept call for imported
 * orders whose shipping status is shipped, partially shipped or delivered, and pushes tracking
 * data for shipments queued in the ManoManoShipment table. The two systems are linked by an order
 * note made of ORDER_NOTE_TRANSACTION_ID followed by the marketplace order reference; import
 * writes it, and the lookup, accept, tracking, refuse and refund paths all read it back. Sync
 * saves LastUpdated only when every per-store step reports success.
 */
using MelveVo.Plugin.Misc.ManoManoConnector.Core;
using MelveVo.Plugin.Misc.ManoManoConnector.Data;
using MelveVo.Plugin.Misc.ManoManoConnector.Domain;
using MelveVo.Plugin.Misc.ManoManoConnector.Logger;
using Microsoft.EntityFrameworkCore;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Data;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Tax;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Orders;
using Nop.Services.Security;
using Nop.Services.Shipping;
using Nop.Services.Stores;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace MelveVo.Plugin.Misc.ManoManoConnector.Services
{
	/// <summary>
	/// An instance reads its debug flag once at construction and builds its logger from it; all
	/// other state lives in the repositories and services it is given.
	/// </summary>
	public class ManoManoConnectorService : IManoManoConnectorService
	{
		private const string SHIPMENT_KEY = "ShippingEasy.Queue";

		private const int TRACKING_DAYS = 7;

		/// <summary>
		/// Cache key prefix that is removed after a product is inserted, so cached entries built
		/// before the insert are dropped.
		/// </summary>
		private const string PRODUCT_PICTURE_MODEL_KEY = "Nop.product.";

		/// <summary>
		/// Prefix of the order note that ties a nop order to a marketplace order. The reference is
		/// whatever follows its 16 characters: a note made of the prefix plus ABC123 yields ABC123.
		/// Import writes it once per order, and every path that talks back to the marketplace
		/// searches for it.
		/// </summary>
		private const string ORDER_NOTE_TRANSACTION_ID = "ManoManoOrderId=";

		private readonly IRepository<ManoManoShipment> _manomanoShipmentMapRepository;

		private readonly IRepository<Product> _productRepository;

		/// <summary>
		/// Queried directly through Table to match attribute combinations by SKU, part number,
		/// GTIN, or product id plus attributes XML.
		/// </summary>
		private readonly IRepository<ProductAttributeCombination> _productAttributeCombination;

		private readonly ISettingService _settingService;

		private readonly IOrderService _orderService;

		private readonly IShipmentService _shipmentService;

		private readonly IShippingService _shippingService;

		private readonly IAddressService _addressService;

		private readonly ICountryService _countryService;

		private readonly IStateProvinceService _stateProvinceService;

		private readonly IGenericAttributeService _genericAttributeService;

		private readonly IPriceCalculationService _priceCalculationService;

		private readonly ICustomerService _customerService;

		private readonly IStoreService _storeService;

		private readonly ILanguageService _languageService;

		private readonly IEncryptionService _encryptionService;

		private readonly ICurrencyService _currencyService;

		private readonly CustomerSettings _customerSettings;

		private readonly AddressSettings _addressSettings;

		private readonly CurrencySettings _currencySettings;

		private readonly TaxSettings _taxSettings;

		private readonly ShoppingCartSettings _shoppingCartSettings;

		private readonly ICustomNumberFormatter _customNumberFormatter;

		private readonly IProductAttributeFormatter _productAttributeFormatter;

		private readonly IEventPublisher _eventPublisher;

		private readonly ICacheManager _cacheManager;

		/// <summary>
		/// Cast to EF Core's DbContext in the mapping lookup to run a raw ADO.NET command, and also
		/// used for EntityFromSql there.
		/// </summary>
		private readonly IDbContext _dbContext;

		private readonly ManoManoConnectorObjectContext _manomanoConnectorObjectContext;

		private readonly bool updateLastShippedDate;

		/// <summary>
		/// Read from the settings once in the constructor and checked by Log, so a change to the
		/// setting only reaches instances built afterwards.
		/// </summary>
		private bool showDebugInfo;

		/// <summary>
		/// Built with the same debug flag; Log is its only caller in this class.
		/// </summary>
		private readonly ZENDATRALogger logger;

		/// <summary>
		/// Every dependency is stored as given; the only work done here is loading the settings to
		/// set the debug flag and the logger.
		/// </summary>
		public ManoManoConnectorService(IRepository<ManoManoShipment> manomanoShipmentMapRepository, IRepository<Product> productRepository, IRepository<ProductAttributeCombination> productAttributeCombination, ISettingService settingService, IOrderService orderService, IShipmentService shipmentService, IShippingService shippingService, IAddressService addressService, ICountryService countryService, IStateProvinceService stateProvinceService, IGenericAttributeService genericAttributeService, IPriceCalculationService priceCalculationService, ICustomerService customerService, IStoreService storeService, ILanguageService languageService, IEncryptionService encryptionService, ICurrencyService currencyService, CustomerSettings customerSettings, AddressSettings addressSettings, CurrencySettings currencySettings, TaxSettings taxSettings, ShoppingCartSettings shoppingCartSettings, ICustomNumberFormatter customNumberFormatter, IProductAttributeFormatter productAttributeFormatter, IEventPublisher eventPublisher, ICacheManager cacheManager, IDbContext dbContext, ManoManoConnectorObjectContext manomanoConnectorObjectContext)
		{
			this._manomanoShipmentMapRepository = manomanoShipmentMapRepository;
			this._productRepository = productRepository;
			this._productAttributeCombination = productAttributeCombination;
			this._settingService = settingService;
			this._orderService = orderService;
			this._shipmentService = shipmentService;
			this._shippingService = shippingService;
			this._addressService = addressService;
			this._countryService = countryService;
			this._stateProvinceService = stateProvinceService;
			this._genericAttributeService = genericAttributeService;
			this._priceCalculationService = priceCalculationService;
			this._customerService = customerService;
			this._storeService = storeService;
			this._languageService = languageService;
			this._encryptionService = encryptionService;
			this._currencyService = currencyService;
			this._customerSettings = customerSettings;
			this._addressSettings = addressSettings;
			this._currencySettings = currencySettings;
			this._taxSettings = taxSettings;
			this._shoppingCartSettings = shoppingCartSettings;
			this._customNumberFormatter = customNumberFormatter;
			this._productAttributeFormatter = productAttributeFormatter;
			this._eventPublisher = eventPublisher;
			this._cacheManager = cacheManager;
			this._dbContext = dbContext;
			this._manomanoConnectorObjectContext = manomanoConnectorObjectContext;

			this.updateLastShippedDate = false;

			// Loaded without a store id, so the debug flag comes from the default settings scope
			// and not from any one store.
			var manoManoSettings = this._settingService.LoadSetting<ManoManoSettings>();
			this.showDebugInfo = manoManoSettings.showDebugInfo;

			this.logger = new ZENDATRALogger(this.showDebugInfo);
		}

		/// <summary>
		/// Writes only when debug output is on. Callers that build large messages check the flag
		/// themselves first, so the StringBuilder work is skipped as well.
		/// </summary>
		private void Log(string message)
		{
			if (this.showDebugInfo)
				this.logger.LogMessage(message);
		}

		private void LogAndWriteToLog(string message)
		{
		}

		/// <summary>
		/// A store counts as configured only when it is enabled and both Login and Password are
		/// non-blank. Callers treat an unconfigured store as having nothing to do and return true,
		/// so it never stops Sync from saving LastUpdated.
		/// </summary>
		private bool IsSettingValid(ManoManoSettings manomanoSettings)
		{
			if (!manomanoSettings.Enabled)
				return false;
			if(string.IsNullOrWhiteSpace(manomanoSettings.Login) || string.IsNullOrWhiteSpace(manomanoSettings.Password))
				return false;

			return true;
		}

		/// <summary>
		/// Pushes tracking data for this store's queued shipments, then prunes the queue. Returns
		/// false only for a null store. A failed push is recorded in failedShipmentIds and keeps
		/// its queue row, but the method still returns true.
		/// </summary>
		private bool ProcessManoManoShipping(Store store)
		{
			if (store == null)
				return false;

			var manoManoSettings = this._settingService.LoadSetting<ManoManoSettings>(store.Id);
			if (!this.IsSettingValid(manoManoSettings))
				return true;
			if (!manoManoSettings.SendTrackNumber)
				return true;

			// The queue holds rows for every store; rows whose order belongs to another store are
			// left in place by the pruning loop below.
			var manomanoCustomShipments = this.GetManoManoShipments();
			if (manomanoCustomShipments.Count == 0)
				return true;

			var shipmentKeys = manomanoCustomShipments.Select(s => s.ShipmentId).ToArray();

			// A LastUpdated more than 80 whole days old, or in the future, is reset to now on this
			// loaded copy only. TimeSpan.Days truncates, so 80 days and 23 hours counts as 80 and
			// is kept. In this method the value only feeds the log line.
			var lastUpdated = DateTime.UtcNow;
			var days = (lastUpdated - manoManoSettings.LastUpdated).Days;
			if (days <0 || days >80)
			{
				manoManoSettings.LastUpdated = lastUpdated;
			}
			if (this.showDebugInfo)
				this.Log($"Store: {store.Id} Last Updated: {manoManoSettings.LastUpdated} Shipment Keys: {string.Join(",", shipmentKeys)}");

			// Shipments that no longer exist drop out of this result, and the pruning loop then
			// deletes their queue rows.
			var shipments = this._shipmentService.GetShipmentsByIds(shipmentKeys);

			// If none of the queued ids resolve to a shipment, the whole queue is cleared,
			// including rows queued for other stores.
			if (!shipments.Any())
			{
				this.Log("No shipments found");

				foreach (var item in manomanoCustomShipments)
				{
					this.DeleteManoManoShipment(item);
				}
				return true;
			}
			
			var failedShipmentIds = new List<int>();
			foreach (var shipment in shipments)
			{
				// Only shipments with both a shipped date and a tracking number are pushed; the
				// others wait in the queue until they have both or until they age out.
				if(shipment.ShippedDateUtc.HasValue == true &&
						string.IsNullOrWhiteSpace(shipment.TrackingNumber) == false)
				{
					var order = shipment.Order;
					if(order !=null && order.StoreId == store.Id)
					{
						// The text after the prefix is the marketplace order id. Substring skips
						// exactly the prefix length, so the note is expected to start with the
						// prefix.
						var orderNoteTransaction = order.OrderNotes.FirstOrDefault(n =>
								n.Note.Contains(ORDER_NOTE_TRANSACTION_ID));
						if (orderNoteTransaction != null)
						{
							var manomanoOrderId = orderNoteTransaction.Note.Substring(ORDER_NOTE_TRANSACTION_ID.Length);
							if (!string.IsNullOrWhiteSpace(manomanoOrderId))
							{
								var trackingNumber = "";
								// The tracking URL comes from the shipment's tracker when it
								// yields one, otherwise from the TrackingUrl setting.
								var shipmentTracker = this._shipmentService.GetShipmentTracker(shipment);
								if (shipmentTracker != null)
								{
									trackingNumber = shipmentTracker.GetUrl(shipment.TrackingNumber);
								}
								if (string.IsNullOrWhiteSpace(trackingNumber))
								{
									trackingNumber = manoManoSettings.TrackingUrl;
								}

								// Builds a form-style query string such as
								// manomano_order_id=A1&tracking_code=T9&tracking_url=U&carrier=C&products[1][reference_sku]=S&products[1][reference_quantity]=2&shipped_at=yyyy-MM-dd;
								// optional parts are left out when blank.
								var trackOrderingInfo = new StringBuilder();
								trackOrderingInfo.Append($"manomano_order_id={manomanoOrderId}");
								if (!string.IsNullOrWhiteSpace(shipment.TrackingNumber))
								{
									trackOrderingInfo.Append($"&tracking_code={shipment.TrackingNumber.Trim()}");
								}
								if (!string.IsNullOrWhiteSpace(trackingNumber))
								{
									trackOrderingInfo.Append($"&tracking_url={trackingNumber.Trim()}");
								}
								// The carrier is left out when the order's shipping method is the
								// literal name Pickup.
								if (!string.IsNullOrEmpty(order.ShippingMethod) && order.ShippingMethod != "Pickup")
								{
									trackOrderingInfo.Append($"&carrier={order.ShippingMethod.Trim()}");
								}
								// Product indexes in the query start at 1 and advance once for
								// every shipment item.
								var itemNo = 1;
								foreach (var si in shipment.ShipmentItems)
								{
									var orderItem = order.OrderItems.FirstOrDefault(o => o.Id == si.OrderItemId);
									if (orderItem != null)
									{
										// Finds the combination the item was ordered with, so the
										// reference sent back can be that combination's own SKU,
										// part number or GTIN. The product's value is used when
										// there is no combination or its field is null. The Id key
										// keeps the product id, and a blank result falls back to
										// the product SKU.
										var combination = this._productAttributeCombination.Table.FirstOrDefault(c => c.ProductId == orderItem.ProductId && c.AttributesXml == orderItem.AttributesXml);
										var productKeyString = orderItem.ProductId.ToString();
										switch (manoManoSettings.ProductKey)
										{
											case ProductKey.Sku:
												productKeyString = combination?.Sku ?? orderItem.Product.Sku;
												break;
											case ProductKey.ManufacturerPartNumber:
												productKeyString = combination?.ManufacturerPartNumber ?? orderItem.Product.ManufacturerPartNumber;
												break;
											case ProductKey.Gtin:
												productKeyString = combination?.Gtin ?? orderItem.Product.Gtin;
												break;
										}
										if (string.IsNullOrWhiteSpace(productKeyString))
											productKeyString = orderItem.Product.Sku;
										trackOrderingInfo.Append($"&products[{itemNo}][reference_sku]={productKeyString}");
									}
									trackOrderingInfo.Append($"&products[{itemNo}][reference_quantity]={si.Quantity}");
									++itemNo;
								}
								// Always true here because of the filter above; the shipped date
								// is sent as a plain date in yyyy-MM-dd form.
								if (shipment.ShippedDateUtc.HasValue)
								{
									trackOrderingInfo.Append($"&shipped_at={shipment.ShippedDateUtc.Value.ToString("yyyy-MM-dd")}");
								}

								string errorMsg = "";
								// A null reply or any error text counts as failure. The shipment
								// id is remembered so its queue row survives until the next run.
								var updateOk = ManoManoHelper.CreateShipping(manoManoSettings, trackOrderingInfo.ToString(), out errorMsg);
								if (updateOk == null || !string.IsNullOrWhiteSpace(errorMsg))
								{
									var msg = $"Ordering Shipping failed Tracking:{shipment.TrackingNumber} for Manomano OrderID:{manomanoOrderId} Message:{errorMsg}";
									if (this.showDebugInfo)
										this.Log(msg);
									this.LogAndWriteToLog(msg);
									failedShipmentIds.Add(shipment.Id);
								}
								else
								{
									// This note records a successful push; nothing in this class
									// reads it back.
									order.OrderNotes.Add(new OrderNote
									{
										Note = "Tracking Update to Manomano OK",
										DisplayToCustomer = false,
										CreatedOnUtc = DateTime.UtcNow
									});
									this._orderService.UpdateOrder(order);
								}
							}
						}
					}
				}
			}

			// Decides which queue rows to drop. A row is deleted when its shipment is gone, when
			// the shipment is 10 days old or more, or when a younger shipment was shipped with
			// tracking and pushed without failure. For example, a shipment created 3 days ago
			// whose push failed stays for a retry, while one created 12 days ago is deleted
			// whatever its state.
			foreach (var manomanoShipment in manomanoCustomShipments)
			{
				//for tracking number
				var shipment = shipments.FirstOrDefault(es => es.Id == manomanoShipment.ShipmentId);
				if (shipment != null)
				{
					// the shipment of another store is processed with that store
					if (shipment.Order != null && shipment.Order.StoreId != store.Id)
						continue;
					// Rows for shipments younger than 10 days are kept while they are unshipped,
					// lack tracking, or failed this run.
					if (shipment.CreatedOnUtc.AddDays(10) > DateTime.UtcNow)
					{
						if (!shipment.ShippedDateUtc.HasValue ||
							string.IsNullOrWhiteSpace(shipment.TrackingNumber) ||
							failedShipmentIds.Contains(shipment.Id))
						{
							// the shipment is not yet processed locally, or ManoMano did not take its tracking yet
							continue;
						}
					}
				}

				this.DeleteManoManoShipment(manomanoShipment);
			}

			return true;
		}

		/// <summary>
		/// Sends an accept call for each recent imported order that has reached a shipped state and
		/// has no acceptance note yet. The note added on success stops the same order from being
		/// accepted again on later runs. A failed call is logged and retried next run; the method
		/// returns false only for a null store.
		/// </summary>
		private bool ProcessManoManoAccepting(Store store)
		{
			if (store == null)
				return false;

			var manoManoSettings = this._settingService.LoadSetting<ManoManoSettings>(store.Id);
			if (!this.IsSettingValid(manoManoSettings))
				return true;

			// Same LastUpdated reset as in the shipping step; here too it only affects the log
			// line.
			var lastUpdated = DateTime.UtcNow;
			var days = (lastUpdated - manoManoSettings.LastUpdated).Days;
			if (days < 0 || days > 80)
			{
				manoManoSettings.LastUpdated = lastUpdated;
			}
			this.Log($"Store: {store.Id} Last Updated: {manoManoSettings.LastUpdated}");

			// Asks for this store's orders created in the last 30 days with shipping status
			// Shipped, PartiallyShipped or Delivered. The note prefix is passed as a filter as
			// well, and each order is still checked for the note below. int.MaxValue as page size
			// returns every match in one page.
			var orders = this._orderService.SearchOrders(store.Id, 0, 0, 0, 0, 0, 0, null,
				DateTime.UtcNow.AddDays(-30), null, null, null,
				new List<int> { (int)ShippingStatus.Shipped, (int)ShippingStatus.PartiallyShipped, (int)ShippingStatus.Delivered },
				null, null, "", ORDER_NOTE_TRANSACTION_ID, 0, int.MaxValue, false);

			if (!orders.Any())
				return true;

			foreach (var order in orders)
			{
				// The acceptance note is the only record that an order was already accepted, so
				// its text must match the note written below.
				var orderNoteAccepted = order.OrderNotes.FirstOrDefault(n =>
						n.Note.Contains("Order Accepted at Manomano"));
				if (orderNoteAccepted != null)
					continue;

				var orderNoteTransaction = order.OrderNotes.FirstOrDefault(n =>
						n.Note.Contains(ORDER_NOTE_TRANSACTION_ID));
				if (orderNoteTransaction == null)
					continue;

				var manomanoOrderId = orderNoteTransaction.Note.Substring(ORDER_NOTE_TRANSACTION_ID.Length);
				if (string.IsNullOrWhiteSpace(manomanoOrderId))
					continue;

				string errorMsg = "";
				var acceptOk = ManoManoHelper.AcceptOrder(manoManoSettings, manomanoOrderId, out errorMsg);
				if (acceptOk == null || !string.IsNullOrWhiteSpace(errorMsg))
				{
					var msg = $"Ordering Accept failed for Manomano OrderID:{manomanoOrderId} Message:{errorMsg}";
					if (this.showDebugInfo)
						this.Log(msg);
					this.LogAndWriteToLog(msg);
					continue;
				}

				order.OrderNotes.Add(new OrderNote
				{
					Note = "Order Accepted at Manomano",
					DisplayToCustomer = false,
					CreatedOnUtc = DateTime.UtcNow
				});
				this._orderService.UpdateOrder(order);
			}

			return true;
		}

		//customer

		private Customer GetCustomerByManoManoAccount(string email, int storeId)
		{
			// Returns the customer with this email, restoring one that was soft-deleted, or
			// registers a new one. A new customer gets a random password, the Registered role in
			// place of Guests, and a shared role that is created on first use. Returns null for a
			// blank email, and throws NopException when the Registered role cannot be loaded, at
			// which point the customer row has already been inserted.
			if (string.IsNullOrWhiteSpace(email))
				return null;

			this.Log(string.Format("Search customer by email: {0} for NopStation Store {1}", email, storeId));

			email = email.Trim();

			//Find by email
			Customer customer = this._customerService.GetCustomerByEmail(email);
			if (customer != null)
			{
				// A soft-deleted customer is reactivated and reused instead of creating a second
				// account with the same email.
				if (customer.Deleted == true)
				{
					customer.Deleted = false;
					this._customerService.UpdateCustomer(customer);
				}
				return customer;
			}

			// The email doubles as username, and the store that triggered the import is recorded
			// as the registration store.
			customer = new Customer
			{
				CustomerGuid = Guid.NewGuid(),
				Email = email,
				Username = email,
				VendorId = 0,
				AdminComment = "Created via ManoMan",
				IsTaxExempt = false,
				Active = true,
				CreatedOnUtc = DateTime.UtcNow,
				LastActivityDateUtc = DateTime.UtcNow,
				RegisteredInStoreId = storeId
			};
			this._customerService.InsertCustomer(customer);

			// 12 random bytes encode to a 16-character Base64 string. The password is not
			// returned, so it exists only in the CustomerPassword row.
			var passwordBytes = new byte[12];
			using (var randomNumberGenerator = RandomNumberGenerator.Create())
				randomNumberGenerator.GetBytes(passwordBytes);
			var password = Convert.ToBase64String(passwordBytes);

			var customerPassword = new CustomerPassword
			{
				Customer = customer,
				PasswordFormat = this._customerSettings.DefaultPasswordFormat,
				CreatedOnUtc = DateTime.UtcNow
			};
			// Stores the password in whichever format the customer settings require; the hashed
			// case uses a 5-byte salt key and the configured hash format.
			switch (this._customerSettings.DefaultPasswordFormat)
			{
				case PasswordFormat.Clear:
					customerPassword.Password = password;
					break;
				case PasswordFormat.Encrypted:
					customerPassword.Password = this._encryptionService.EncryptText(password);
					break;
				case PasswordFormat.Hashed:
					var saltKey = this._encryptionService.CreateSaltKey(5);
					customerPassword.PasswordSalt = saltKey;
					customerPassword.Password = this._encryptionService.CreatePasswordHash(password, saltKey, this._customerSettings.HashedPasswordFormat);
					break;
			}
			this._customerService.InsertCustomerPassword(customerPassword);

			var registeredRole = this._customerService.GetCustomerRoleBySystemName(NopCustomerDefaults.RegisteredRoleName);
			if (registeredRole == null)
				throw new NopException("'Registered' role could not be loaded");
			customer.CustomerRoles.Add(registeredRole);

			// The Guests role is dropped when present, so the account counts only as registered.
			var roleGuest = customer.CustomerRoles.FirstOrDefault(cr => cr.SystemName == NopCustomerDefaults.GuestsRoleName);
			if (roleGuest != null)
				customer.CustomerRoles.Remove(roleGuest);

			// The role is looked up by system name and created on first use, so every customer
			// created here shares it.
			const string ManomaniacsRoleName = "ManoManiacs";
			var manomaniacsRole = this._customerService.GetCustomerRoleBySystemName(ManomaniacsRoleName);
			if (manomaniacsRole == null)
			{
				manomaniacsRole = new CustomerRole
				{
					Name = "Manomaniacs",
					Active = true,
					IsSystemRole = true,
					SystemName = ManomaniacsRoleName
				};
				this._customerService.InsertCustomerRole(manomaniacsRole);
			}
			customer.CustomerRoles.Add(manomaniacsRole);

			this._customerService.UpdateCustomer(customer);

			return customer;
		}

		#region product

		/// <summary>
		/// Resolves a marketplace line to a nop product by the configured ProductKey, trying
		/// products first and then attribute combinations. pc holds whatever the combination search
		/// found, and the caller copies its attributes XML onto the order item. With no match,
		/// NewProduct decides: None returns null, UseOneVirtualProduct reuses or creates one shared
		/// zero-price product, and any other value creates an unpublished product from the line's
		/// SKU, title and price.
		/// </summary>
		private Product StpProduct(contentOrderProduct orderItem, ManoManoSettings manoManoSettings, out ProductAttributeCombination pc)
		{
			pc = null;

			if (orderItem == null)
				return null;

			// Every key compares against the line's trimmed sku value; a missing title becomes
			// "Product " followed by the raw sku.
			var productSKU = (orderItem.sku ?? "").Trim();
			var productTitle = !string.IsNullOrWhiteSpace(orderItem.title) ? orderItem.title : $"Product {orderItem.sku}";

			if (this.showDebugInfo)
				this.Log($"StpProduct productSKU:{productSKU} ProductTitle: {productTitle} ProductKey: {manoManoSettings.ProductKey}");

			switch (manoManoSettings.ProductKey)
			{
				case ProductKey.Id:
					if (!string.IsNullOrWhiteSpace(productSKU))
					{
						var idProduct = 0;
						// Under the Id key a non-numeric value, or an id of a missing or deleted
						// product, finds nothing. This key has no combination fallback.
						if (int.TryParse(productSKU, out idProduct))
						{
							var product = this._productRepository.GetById(idProduct);
							if (product != null && product.Deleted == false)
							{
								this.Log(string.Format("Item ID: {0} found product key #{1}", orderItem.sku, product.Id));
								return product;
							}
						}
					}
					break;

				case ProductKey.Sku:
					if (!string.IsNullOrWhiteSpace(productSKU))
					{
						// OrderBy(Id) makes the lowest-id product win when several share the
						// value; deleted products are excluded in the query itself.
						var product = this._productRepository.Table.OrderBy(x => x.Id).FirstOrDefault(p => p.Deleted == false && p.Sku == productSKU);
						if (product != null && product.Deleted == false)
						{
							this.Log(string.Format("Item SKU: {0} found product key #{1}", orderItem.sku, product.Id));
							return product;
						}

						//search the combo
						pc = this._productAttributeCombination.Table.OrderBy(x => x.Id).FirstOrDefault(p => p.Sku == productSKU);
						// A combination counts only when its product exists and is not deleted.
						if (pc != null && pc.Product != null && pc.Product.Deleted == false)
						{
							product = pc.Product;
							this.Log(string.Format("Item SKU: {0} from combo found product key #{1}", productSKU, product.Id));
							return product;
						}
					}
					break;

				case ProductKey.ManufacturerPartNumber:
					if (!string.IsNullOrWhiteSpace(productSKU))
					{
						var product = this._productRepository.Table.OrderBy(x => x.Id).FirstOrDefault(p => p.Deleted == false && p.ManufacturerPartNumber == productSKU);
						if (product != null && product.Deleted == false)
						{
							this.Log(string.Format("Item SKU: {0} found product key #{1}", orderItem.sku, product.Id));
							return product;
						}


						pc = this._productAttributeCombination.Table.OrderBy(x => x.Id).FirstOrDefault(p => p.ManufacturerPartNumber == productSKU);
						if (pc != null && pc.Product != null && pc.Product.Deleted == false)
						{
							product = pc.Product;
							this.Log(string.Format("Item Sku: {0} from combo found product key #{1}", productSKU, product.Id));
							return product;
						}
					}
					break;

				case ProductKey.Gtin:
					if (!string.IsNullOrWhiteSpace(productSKU))
					{
						var product = this._productRepository.Table.OrderBy(x => x.Id).FirstOrDefault(p => p.Deleted == false && p.Gtin == productSKU);
						if (product != null && product.Deleted == false)
						{
							this.Log(string.Format("Product SKU: {0} found product key #{1}", orderItem.sku, product.Id));
							return product;
						}


						pc = this._productAttributeCombination.Table.OrderBy(x => x.Id).FirstOrDefault(p => p.Gtin == productSKU);
						if (pc != null && pc.Product != null && pc.Product.Deleted == false)
						{
							product = pc.Product;
							this.Log(string.Format("Item Sku: {0} from combo found product key #{1}", productSKU, product.Id));
							return product;
						}
					}
					break;
			} //end switch


			this.Log(string.Format("Item SKU: {0} searching for product by name {1}", productSKU, productTitle));

			// The price is parsed with the invariant culture, so a decimal point is expected; a
			// value that fails to parse leaves 0.
			decimal price = 0;
			if (!string.IsNullOrWhiteSpace(orderItem.price))
			{
				decimal.TryParse(orderItem.price, NumberStyles.Any, CultureInfo.InvariantCulture, out price);
			}

			this.Log(string.Format("Create new product SKU: {0} Price: {1}", productSKU, price));

			// With None the line is not mapped, and the caller leaves it off the order.
			if (manoManoSettings.NewProduct == NewProductAdjustment.None)
				return null;

			// All unmatched lines then map to one product with a fixed SKU and zero price. It is
			// created on the first miss and found again by that SKU afterwards.
			if (manoManoSettings.NewProduct == NewProductAdjustment.UseOneVirtualProduct)
			{
				productSKU = "UseOneVirtualProduct";
				productTitle = "NopTemp";
				price = 0;

				var virtualProduct = this._productRepository.Table.OrderBy(x => x.Id).FirstOrDefault(p => p.Deleted == false && p.Sku == productSKU);
				if (virtualProduct != null)
				{
					this.Log(string.Format("Virtual product SKU: {0} key #{1}", productSKU, virtualProduct.Id));
					return virtualProduct;
				}
			}
			this.Log(string.Format("Create new product SKU: {0} Price: {1}", productSKU, price));
			// New products are unpublished simple products that do not track stock, with both
			// price and cost set to the marketplace price.
			var newProduct = new Product
			{
				Sku = productSKU,
				Name = productTitle,
				Published = false,
				Price = price,
				ProductCost = price,
				ProductType = ProductType.SimpleProduct,
				LowStockActivity = LowStockActivity.Nothing,
				ManageInventoryMethod = ManageInventoryMethod.DontManageStock,
				CreatedOnUtc = DateTime.UtcNow,
				UpdatedOnUtc = DateTime.UtcNow,
				IsShipEnabled = true
			};
			// Inserted first so it has an id; the cache prefix is cleared and the insert event
			// published only after that.
			this._productRepository.Insert(newProduct);
			this._cacheManager.RemoveByPrefix(PRODUCT_PICTURE_MODEL_KEY);

			//event notification
			this._eventPublisher.EntityInserted(newProduct);

			this.Log(string.Format("Created new product id: {0}", newProduct.Id));
			return newProduct;
		}

		#endregion

		#region order status

		/// <summary>
		/// Maps the marketplace status string to nop statuses, starting from Processing, Paid and
		/// NotYetShipped. refused and refunded set Refunded, shipped sets Shipped, and canceled
		/// sets Cancelled with Refunded; a blank or unknown status keeps the defaults. The
		/// comparison is exact and case-sensitive, so "Shipped" keeps NotYetShipped.
		/// </summary>
		private void StpOrderStatus(
			ManoManoOrder manomanoOrder,
			out OrderStatus os, out PaymentStatus ps, out ShippingStatus ss)
		{
			os = OrderStatus.Processing;
			ps = PaymentStatus.Paid;
			ss = ShippingStatus.NotYetShipped;
			if (string.IsNullOrWhiteSpace(manomanoOrder.status))
				return;

			if (manomanoOrder.status == "refused")
			{
				os = OrderStatus.Processing;
				ps = PaymentStatus.Refunded;
			}
			if (manomanoOrder.status == "shipped")
			{
				ss = ShippingStatus.Shipped;
			}
			if (manomanoOrder.status == "canceled")
			{
				os = OrderStatus.Cancelled;
				ps = PaymentStatus.Refunded;
			}
			if (manomanoOrder.status == "refunded")
			{
				os = OrderStatus.Processing;
				ps = PaymentStatus.Refunded;
			}
		}

		#endregion

		/// <summary>
		/// Imports the orders returned by GetLastOrders for this store. Known references only get
		/// status updates; new ones become nop orders with items, stock adjustment and the linking
		/// note. Returns false on a fetch error, on an Error result from
		/// PrepareManoManoOrderDetails (which stops the remaining orders), or on any exception;
		/// orders created before the stop stay in place.
		/// </summary>
		private bool ProcessManoManoOrders(Store store)
		{
			if (store == null)
				return false;

			var manoManoSettings = this._settingService.LoadSetting<ManoManoSettings>(store.Id);
			if (!this.IsSettingValid(manoManoSettings))
				return true;


			// Same LastUpdated reset as the other steps; here the value reaches only the log
			// lines, including the one in the catch block.
			var lastUpdated = DateTime.UtcNow;
			var days = (lastUpdated - manoManoSettings.LastUpdated).Days;
			if (days < 0 || days > 80)
			{
				manoManoSettings.LastUpdated = lastUpdated;
			}
			if (this.showDebugInfo)
				this.Log($"Store: {store.Id} Last Updated: {manoManoSettings.LastUpdated}");

			try
			{
				string errorMsg = "";
				// A null result or any error text counts as failure for the whole store run.
				var lastOrders = ManoManoHelper.GetLastOrders(manoManoSettings, out errorMsg);
				if (lastOrders == null || !string.IsNullOrWhiteSpace(errorMsg))
				{
					var msg = $"Error: Manomano GetLastOrders Message:{errorMsg}";
					if (this.showDebugInfo)
						this.Log(msg);
					this.LogAndWriteToLog(msg);
					return false;
				}
				if (lastOrders.datas == null || !lastOrders.datas.Any())
				{
					return true;
				}

				// One database lookup covers every reference in the batch; Distinct keeps a
				// reference listed several times from producing duplicate query parameters.
				var manomanoNopOrderDic =
					this.GetManoManoToNopMappingsForOrdersList(lastOrders.datas.Select(a => a.order_ref).Distinct().ToList());

				foreach (var manomanoOrder in lastOrders.datas)
				{
					if (this.showDebugInfo)
					{
						var orderInfo = new StringBuilder();
						orderInfo.AppendLine($"Manomano Order Ref:{manomanoOrder.order_ref}");
						orderInfo.AppendLine($"FirstName:{manomanoOrder.firstname}");
						orderInfo.AppendLine($"LastName:{manomanoOrder.lastname}");
						if (manomanoOrder.billing_address != null)
						{
							orderInfo.AppendLine($"Billing_Email:{manomanoOrder.billing_address.email}");
						}
						if (manomanoOrder.shipping_address != null)
						{
							orderInfo.AppendLine($"Shipping_Email:{manomanoOrder.shipping_address.email}");
						}
						orderInfo.AppendLine($"total_price:{manomanoOrder.total_price}");
						orderInfo.AppendLine($"products_price:{manomanoOrder.products_price}");
						orderInfo.AppendLine($"shipping_price:{manomanoOrder.shipping_price}");
						orderInfo.AppendLine($"Order Time:{manomanoOrder.order_time}");
						orderInfo.AppendLine($"********");

						this.Log(orderInfo.ToString());
					}

					// Orders missing an address or products are skipped with no record kept, so
					// nothing stops them from being considered again on a later run.
					if (manomanoOrder.billing_address == null || manomanoOrder.shipping_address == null)
					{
						this.Log($"no Address available. ignore...");
						continue;
					}
					if (manomanoOrder.products == null || manomanoOrder.products.Count() == 0)
					{
						this.Log($"no product in order available. ignore...");
						continue;
					}

					OrderStatus orderStatus;
					PaymentStatus paymentStatus;
					ShippingStatus shippingStatus;
					this.StpOrderStatus(manomanoOrder, out orderStatus, out paymentStatus, out shippingStatus);


					// An order already linked by note is never created again. Only two changes are
					// written back: a move to Cancelled sets OrderStatus, and a move to Refunded
					// sets PaymentStatus; other differences, such as shipping status, are only
					// logged.
					var existOrder = manomanoNopOrderDic.ContainsKey(manomanoOrder.order_ref) ? manomanoNopOrderDic[manomanoOrder.order_ref] : null;
					if (existOrder != null)
					{
						if (this.showDebugInfo)
							this.Log($"*** Updating Order");
						if (existOrder.OrderStatus != orderStatus ||
							existOrder.ShippingStatus != shippingStatus ||
							existOrder.PaymentStatus != paymentStatus)
						{
							if (this.showDebugInfo)
							{
								var msgStatus = new StringBuilder();
								msgStatus.AppendLine($"Order Status {existOrder.OrderStatus} => {orderStatus}");
								msgStatus.AppendLine($"Shipping Status {existOrder.ShippingStatus} => {shippingStatus}");
								msgStatus.AppendLine($"Payment Status {existOrder.PaymentStatus} => {paymentStatus}");
								this.Log(msgStatus.ToString());
							}

							var orderCancelled = false;
							var orderPaid = false;
							if (existOrder.PaymentStatus != paymentStatus && paymentStatus == PaymentStatus.Paid)
							{
								orderPaid = true;
							}
							if (existOrder.OrderStatus != orderStatus && orderStatus == OrderStatus.Cancelled)
							{
								orderPaid = false;
								orderCancelled = true;
							}
							if ((orderPaid || orderCancelled) && this.updateLastShippedDate)
							{
								this._genericAttributeService.SaveAttribute<bool>(existOrder, "ManoManoOrderProcessed", true);
							}
							if (orderCancelled)
								existOrder.OrderStatus = orderStatus;
							if (existOrder.PaymentStatus != paymentStatus && paymentStatus == PaymentStatus.Refunded)
								existOrder.PaymentStatus = paymentStatus;
							this._orderService.UpdateOrder(existOrder);
						}
						continue;
					}

					// A cancelled order that was never imported is not created.
					if (orderStatus == OrderStatus.Cancelled)
					{
						//if order cancelled but didn't add here yet, ignored
						continue;
					}

					this.Log("*** Creating Order");

					Customer customer = null;
					var email = "";

					// With UseOneCustomerForAllOrders every order goes to one customer built from
					// VirtualEmailAddress, or from a fixed fallback address when that setting is
					// empty. Otherwise the billing email is preferred, then the shipping email,
					// then the same fallback; an order with a blank billing email and a filled
					// shipping email uses the shipping one.
					if (manoManoSettings.UseOneCustomerForAllOrders == true)
					{
						email = string.IsNullOrEmpty(manoManoSettings.VirtualEmailAddress) ? "user@example.com" : manoManoSettings.VirtualEmailAddress.Trim();
						this.Log($"Find Customer by Virtual: {email}");
						customer = this.GetCustomerByManoManoAccount(email, store.Id);
					}
					else
					{
						if (manomanoOrder.billing_address != null)
						{
							if(string.IsNullOrWhiteSpace(manomanoOrder.billing_address.email) == false)
							{
								email = manomanoOrder.billing_address.email;
							}
						}
						if (string.IsNullOrWhiteSpace(email))
						{
							if (manomanoOrder.shipping_address != null)
							{
								if(string.IsNullOrWhiteSpace(manomanoOrder.shipping_address.email) == false)
								{
									email = manomanoOrder.shipping_address.email;
								}
							}
						}
						if (string.IsNullOrWhiteSpace(email))
						{
							email = string.IsNullOrEmpty(manoManoSettings.VirtualEmailAddress) ? "user@example.com" : manoManoSettings.VirtualEmailAddress.Trim();
						}

						email = email.Trim();

						this.Log($"Find Customer by Email: {email}");
						// Only a miss here calls GetCustomerByManoManoAccount, which searches
						// again and creates the account if there is still no match.
						customer = this._customerService.GetCustomerByEmail(email);
						if (customer == null)
						{
							customer = this.GetCustomerByManoManoAccount(email, store.Id);
						}
					}

					// A null customer can only come from a blank email reaching the lookup; the
					// order is then skipped.
					if (customer == null)
					{
						continue;
					}

					this.Log($"Found customer: {customer.Id}");


					// The request carries a fresh OrderGuid and a fixed payment method system
					// name, and both are copied onto the new order below.
					var cartInfo = new ProcessManoManoRequest();
					cartInfo.StoreId = store.Id;
					cartInfo.CustomerId = customer.Id;
					cartInfo.CustomerEmail = customer.Email;
					cartInfo.PaymentMethodSystemName = "Payments.CheckMoneyOrder";
					cartInfo.ManoManoOrder = manomanoOrder;
					cartInfo.ManoManoOrderId = manomanoOrder.order_ref;
					cartInfo.OrderGuid = Guid.NewGuid();

					// An Error result ends the whole store run, not just this order.
					var placeOrderResult = this.PrepareManoManoOrderDetails(cartInfo);
					if (placeOrderResult.Error)
					{
						this.Log("Skip: Error processing Orders");
						this.LogAndWriteToLog("Skip: Error processing Orders");
						return false;
					}

					this.Log($"Processing Orders");

					if (placeOrderResult.BillingAddress == null ||
						placeOrderResult.ShippingAddress == null)
					{
						this.Log($"no Address available. ignore...");
						continue;
					}
					if (placeOrderResult.ManoManoOrder.products == null || placeOrderResult.ManoManoOrder.products.Count() == 0)
					{
						this.Log($"no product in order available. ignore...");
						continue;
					}

					var createdOnUtc = DateTime.UtcNow;
					// order_time is parsed with the sortable "s" pattern, yyyy-MM-ddTHH:mm:ss, and
					// kept as parsed. A blank value leaves the current UTC time. A failed parse
					// sets the out value to DateTime.MinValue, so it is reset to now.
					if(!string.IsNullOrWhiteSpace(manomanoOrder.order_time) && DateTime.TryParseExact(manomanoOrder.order_time,
								   "s",
								   CultureInfo.InvariantCulture, DateTimeStyles.None, out createdOnUtc) == false)
					{
						createdOnUtc = DateTime.UtcNow;
					}

					// Totals, addresses, currency and language come from
					// PrepareManoManoOrderDetails, while order and payment status come from
					// StpOrderStatus above. The IP is fixed to loopback and no paid date is set.
					var order = new Order
					{
						StoreId = cartInfo.StoreId,
						OrderGuid = cartInfo.OrderGuid,
						CustomerId = placeOrderResult.Customer.Id,
						CustomerLanguageId = placeOrderResult.CustomerLanguage.Id,
						CustomerTaxDisplayType = placeOrderResult.CustomerTaxDisplayType,
						CustomerIp = "127.0.0.1",
						OrderSubtotalInclTax = placeOrderResult.OrderSubTotalInclTax,
						OrderSubtotalExclTax = placeOrderResult.OrderSubTotalExclTax,
						OrderSubTotalDiscountInclTax = placeOrderResult.OrderSubTotalDiscountInclTax,
						OrderSubTotalDiscountExclTax = placeOrderResult.OrderSubTotalDiscountExclTax,
						OrderShippingInclTax = placeOrderResult.OrderShippingTotalInclTax,
						OrderShippingExclTax = placeOrderResult.OrderShippingTotalExclTax,
						PaymentMethodAdditionalFeeInclTax = placeOrderResult.PaymentAdditionalFeeInclTax,
						PaymentMethodAdditionalFeeExclTax = placeOrderResult.PaymentAdditionalFeeExclTax,
						TaxRates = placeOrderResult.TaxRates,
						OrderTax = placeOrderResult.OrderTaxTotal,
						OrderTotal = placeOrderResult.OrderTotal,
						RefundedAmount = decimal.Zero,
						OrderDiscount = placeOrderResult.OrderDiscountAmount,

						CheckoutAttributeDescription = placeOrderResult.CheckoutAttributeDescription,
						CheckoutAttributesXml = placeOrderResult.CheckoutAttributesXml,
						CustomerCurrencyCode = placeOrderResult.CustomerCurrencyCode,
						CurrencyRate = placeOrderResult.CustomerCurrencyRate,
						AffiliateId = placeOrderResult.AffiliateId,

						OrderStatus = orderStatus,
						AllowStoringCreditCardNumber = false,
						CardType = string.Empty,
						CardName = string.Empty,
						CardNumber = string.Empty,
						MaskedCreditCardNumber = string.Empty,
						CardCvv2 = string.Empty,
						CardExpirationMonth = string.Empty,
						CardExpirationYear = string.Empty,

						PaymentMethodSystemName = cartInfo.PaymentMethodSystemName,
						PaymentStatus = paymentStatus,
						PaidDateUtc = null,
						BillingAddressId = placeOrderResult.BillingAddress != null ? placeOrderResult.BillingAddress.Id : 0,
						ShippingAddressId = placeOrderResult.ShippingAddress != null ? placeOrderResult.ShippingAddress.Id : 0,
						ShippingStatus = placeOrderResult.ShippingStatus,
						ShippingMethod = placeOrderResult.ShippingMethodName,
						PickupInStore = placeOrderResult.PickupInStore,
						ShippingRateComputationMethodSystemName = placeOrderResult.ShippingRateComputationMethodSystemName,
						CustomValuesXml = null,
						VatNumber = placeOrderResult.VatNumber,
						CreatedOnUtc = createdOnUtc,

						CustomOrderNumber = string.Empty
					};

					if (this.showDebugInfo)
					{
						var msgInfo = new StringBuilder();
						msgInfo.AppendLine("Add Order");
						msgInfo.AppendLine($"StoreId={order.StoreId}");
						msgInfo.AppendLine($"OrderGuid={order.OrderGuid}");
						msgInfo.AppendLine($"CustomerId={order.CustomerId}");
						msgInfo.AppendLine($"CustomerLanguageId={order.CustomerLanguageId}");
						msgInfo.AppendLine($"CustomerTaxDisplayType={order.CustomerTaxDisplayType}");
						msgInfo.AppendLine($"OrderSubtotalInclTax={order.OrderSubtotalInclTax}");
						msgInfo.AppendLine($"OrderSubtotalExclTax={order.OrderSubtotalExclTax}");
						msgInfo.AppendLine($"OrderSubTotalDiscountInclTax={order.OrderSubTotalDiscountInclTax}");
						msgInfo.AppendLine($"OrderSubTotalDiscountExclTax={order.OrderSubTotalDiscountExclTax}");
						msgInfo.AppendLine($"OrderShippingInclTax={order.OrderShippingInclTax}");
						msgInfo.AppendLine($"OrderShippingExclTax={order.OrderShippingExclTax}");
						msgInfo.AppendLine($"PaymentMethodAdditionalFeeInclTax={order.PaymentMethodAdditionalFeeInclTax}");
						msgInfo.AppendLine($"PaymentMethodAdditionalFeeExclTax={order.PaymentMethodAdditionalFeeExclTax}");
						msgInfo.AppendLine($"TaxRates={order.TaxRates}");
						msgInfo.AppendLine($"OrderTax={order.OrderTax}");
						msgInfo.AppendLine($"OrderTotal={order.OrderTotal}");
						msgInfo.AppendLine($"RefundedAmount={order.RefundedAmount}");
						msgInfo.AppendLine($"OrderDiscount={order.OrderDiscount}");
						msgInfo.AppendLine($"CheckoutAttributeDescription={order.CheckoutAttributeDescription}");
						msgInfo.AppendLine($"CheckoutAttributesXml={order.CheckoutAttributesXml}");
						msgInfo.AppendLine($"CustomerCurrencyCode={order.CustomerCurrencyCode}");
						msgInfo.AppendLine($"CurrencyRate={order.CurrencyRate}");
						msgInfo.AppendLine($"AffiliateId={order.AffiliateId}");
						msgInfo.AppendLine($"OrderStatus={order.OrderStatus}");
						msgInfo.AppendLine($"AllowStoringCreditCardNumber={order.AllowStoringCreditCardNumber}");
						msgInfo.AppendLine($"PaymentMethodSystemName={order.PaymentMethodSystemName}");
						msgInfo.AppendLine($"PaymentStatus={order.PaymentStatus}");
						msgInfo.AppendLine($"BillingAddressId={order.BillingAddressId}");
						msgInfo.AppendLine($"ShippingAddressId={order.ShippingAddressId}");
						msgInfo.AppendLine($"ShippingStatus={order.ShippingStatus}");
						msgInfo.AppendLine($"ShippingMethod={order.ShippingMethod}");
						msgInfo.AppendLine($"PickupInStore={order.PickupInStore}");
						msgInfo.AppendLine($"ShippingRateComputationMethodSystemName={order.ShippingRateComputationMethodSystemName}");
						msgInfo.AppendLine($"CreatedOnUtc={order.CreatedOnUtc}");
						this.Log(msgInfo.ToString());
					}

					// Inserted before the items so the order has an id for
					// GenerateOrderCustomNumber.
					this._orderService.InsertOrder(order);

					//generate and set custom order number
					order.CustomOrderNumber = this._customNumberFormatter.GenerateOrderCustomNumber(order);
					this._orderService.UpdateOrder(order);


					// With NotImportProducts set, the order is created with its totals but no
					// items.
					if (manoManoSettings.NotImportProducts == false)
					{
						this.Log($"NopProcessingMno: Add Mno Items to cart");
						foreach (var orderItem in placeOrderResult.ManoManoOrder.products)
						{
							this.Log($"MnoProcessingOrders: Product Sku: {orderItem.sku}");
							ProductAttributeCombination pc = null;
							// When StpProduct returns null the line is left off the order, while
							// the order totals computed earlier still include it.
							var product = StpProduct(orderItem, manoManoSettings, out pc);
							if (product != null)
							{
								// Both the price and the quantity parse with the invariant
								// culture; a value that fails to parse leaves 0, which gives a
								// zero-price or zero-quantity line.
								decimal priceValue = decimal.Zero;
								if (!string.IsNullOrWhiteSpace(orderItem.price))
								{
									decimal.TryParse(orderItem.price, NumberStyles.Any, CultureInfo.InvariantCulture, out priceValue);
								}


								int quantityValue = 0;
								if (!string.IsNullOrWhiteSpace(orderItem.quantity))
								{
									int.TryParse(orderItem.quantity, NumberStyles.Any, CultureInfo.InvariantCulture, out quantityValue);
								}

								// The line total including tax is price times quantity, rounded by
								// the price service when the cart settings ask for rounding.
								var priceInclTaxValue = priceValue * quantityValue;
								if (this._shoppingCartSettings.RoundPricesDuringCalculation)
								{
									priceInclTaxValue = this._priceCalculationService.RoundPrice(priceInclTaxValue);
								}

								var unitPriceInclTaxValue = priceValue;
								var unitPriceExclTaxValue = priceValue;
								var priceExclTaxValue = priceInclTaxValue;

								// With a VAT rate, the values without tax are derived from the
								// price including tax. For example, price 12.00, quantity 2 and
								// vat_rate 20 give a unit price without tax of 12.00/1.20 = 10.00
								// and a line total without tax of 24.00/1.20 = 20.00. Without a
								// rate, the values with and without tax are equal.
								if (!string.IsNullOrWhiteSpace(orderItem.vat_rate))
								{
									decimal vat;
									if (decimal.TryParse(orderItem.vat_rate, NumberStyles.Any, CultureInfo.InvariantCulture, out vat))
									{
										unitPriceExclTaxValue = Math.Round(unitPriceInclTaxValue / (decimal.One + vat / 100), 2);
										priceExclTaxValue = Math.Round(Math.Round(unitPriceInclTaxValue * quantityValue, 2) / (decimal.One + vat / 100), 2);
									}
								}

								// The item weight is copied from the product as it is now.
								var weightValue = product.Weight;

								//attributes
								var attributesDescription = string.Empty;
								string attributesXml = null;
								// Attributes come only from a combination match and are formatted
								// for display, separated by line breaks.
								if (pc != null)
								{
									attributesXml = pc.AttributesXml;
									attributesDescription = this._productAttributeFormatter.FormatAttributes(product, attributesXml, placeOrderResult.Customer,
																												"<br />", true, true, true, true, true);
								}

								var nopOrderItem = new OrderItem
								{
									OrderItemGuid = Guid.NewGuid(),
									Order = order,
									ProductId = product.Id,
									UnitPriceInclTax = unitPriceInclTaxValue,
									UnitPriceExclTax = unitPriceExclTaxValue,
									PriceInclTax = priceInclTaxValue,
									PriceExclTax = priceExclTaxValue,
									OriginalProductCost = product.ProductCost,
									AttributeDescription = attributesDescription,
									AttributesXml = attributesXml,
									Quantity = quantityValue,
									DiscountAmountInclTax = decimal.Zero,
									DiscountAmountExclTax = decimal.Zero,
									DownloadCount = 0,
									IsDownloadActivated = false,
									LicenseDownloadId = 0,
									ItemWeight = weightValue,
									RentalStartDateUtc = null,
									RentalEndDateUtc = null,
								};
								// Each item is saved through UpdateOrder at once, so items added
								// before a later failure stay on the order.
								order.OrderItems.Add(nopOrderItem);
								this._orderService.UpdateOrder(order);

								//inventory
								try
								{
									// ProductService is resolved from the engine container instead
									// of being injected. Stock drops by the line quantity, and any
									// error is only logged, so the order is kept whatever happens
									// to the stock change.
									var productService = EngineContext.Current.Resolve<ProductService>();
									productService.AdjustInventory(product, -nopOrderItem.Quantity, "", "");
									this.Log(string.Format("Order Item SKU: {0} DecreaseProductStockQuantity OK", orderItem.sku));
								}
								catch (Exception exc)
								{
									this.Log(string.Format("Order Item SKU: {0} - Error DecreaseProductStockQuantity {1}", orderItem.sku, exc.Message));
								}
							}
						} //end for
					}

					this.Log($"Mno Order created - Id: {order.Id}");

					// GetManoManoToNopMappingsForOrdersList and the accept, shipping, refuse and
					// refund paths all look for this note, so it must keep the exact form of
					// prefix plus order_ref.
					order.OrderNotes.Add(new OrderNote
					{
						Note = $"{ORDER_NOTE_TRANSACTION_ID}{manomanoOrder.order_ref}",
						DisplayToCustomer = false,
						CreatedOnUtc = DateTime.UtcNow
					});
					this._orderService.UpdateOrder(order);
					
					this.Log($"Mno Order added - Id: {order.Id}");

					// Age is measured from the parsed order time, so an order placed long before
					// the import counts as old.
					var orderAge = DateTime.UtcNow - order.CreatedOnUtc;
					if (orderAge.TotalDays < 7 && this.updateLastShippedDate && paymentStatus == PaymentStatus.Paid)
					{
						this._genericAttributeService.SaveAttribute<bool>(order, "ManoManoOrderProcessed", true);
					}

					// Adding the new order to the map sends a later row with the same reference in
					// this batch down the update path instead of creating a second order.
					manomanoNopOrderDic.Add(manomanoOrder.order_ref, order);


				} //end for loop

				return true;
			} //end try
			catch (Exception exc)
			{
				// Any exception, including one rethrown by the mapping lookup, ends the run for
				// this store with false.
				this.Log($"Error: NUM: {store.Id} LastOrderID: {manoManoSettings.LastUpdated} - {exc.Message}");
				return false;
			}
		}

		/// <summary>
		/// Maps marketplace references to nop orders by finding notes whose text equals the prefix
		/// plus the reference. An empty list returns an empty map without touching the database.
		/// Errors are added to the debug text and rethrown, and that text is never logged on those
		/// paths because the rethrow skips the final Log.
		/// </summary>
		private Dictionary<string, Order> GetManoManoToNopMappingsForOrdersList(IList<string> manomanoOrderIds)
		{
			var nopOrderDic = new Dictionary<string, Order>();

			if (!manomanoOrderIds.Any())
				return nopOrderDic;

			var msg = new StringBuilder();
			if (this.showDebugInfo)
			{
				msg.AppendLine($"Manomano orders list: {string.Join(",", manomanoOrderIds)}");
			}
			try
			{
				msg.AppendLine("*********");
				var manomanoOrderNopOrders = new List<ManoManoToNopOrder>();

				var dbContext = (DbContext)this._dbContext;
				var connection = dbContext.Database.GetDbConnection();
				// The connection is opened only if it was closed, and the finally block closes it
				// only in that case, so a connection EF already had open is left as it was.
				var connectionClosed = connection.State == ConnectionState.Closed;
				try
				{
					try
					{
						if (connectionClosed)
							connection.Open();

						// The command is disposed at the end of the enclosing try block, before
						// the finally closes the connection.
						using var command = dbContext.Database.GetDbConnection().CreateCommand();

						var parameterNames = new List<string>();
						// Creates one parameter per reference, named @p0, @p1 and so on, each
						// holding the full note text, so the IN clause matches notes exactly
						// rather than by substring.
						for (var index = 0; index < manomanoOrderIds.Count; index++)
						{
							var parameter = command.CreateParameter();
							parameter.ParameterName = "@p" + index;
							parameter.Value = ORDER_NOTE_TRANSACTION_ID + manomanoOrderIds[index];
							command.Parameters.Add(parameter);
							parameterNames.Add(parameter.ParameterName);
						}

						// distinct folds repeated identical notes on one order into a single row;
						// identifiers are double-quoted as the SQL dialect in use expects.
						var sql = "select distinct ob.OrderId as OrderId, ob.Note as FieldValue" +
								" FROM OrderNote AS ob" +
								" WHERE ob.\"Note\" in(" + string.Join(",", parameterNames) + ")";

						command.CommandText = sql;
						command.CommandType = CommandType.Text;
						using (var reader = command.ExecuteReader())
						{
							while (reader.Read())
							{
								manomanoOrderNopOrders.Add(new ManoManoToNopOrder
								{
									OrderId = Convert.ToInt32(reader["OrderId"]),
									ManoManoOrderId = reader["FieldValue"].ToString().Substring(ORDER_NOTE_TRANSACTION_ID.Length)
								});
							}
						}
					}
					catch (Exception exc)
					{
						if (this.showDebugInfo)
							msg.AppendLine("Error: GetManoManoToManoManoMappingsForOrdersList: " + exc.Message);
						throw;
					}
				}
				finally
				{
					// Runs on success and on rethrow alike.
					if (connectionClosed && connection.State == ConnectionState.Open)
						connection.Close();
				}

				if (manomanoOrderNopOrders.Any())
				{
					// The ids are integers read back from the database and joined into the IN
					// list, so one query loads every matched order.
					var ordersSql = @"SELECT o.* FROM""Order"" AS o" +
									" WHERE o.\"Id\" in(" + string.Join<int>(",", manomanoOrderNopOrders.Select(o => o.OrderId)) + ");";

					var orders = this._dbContext.EntityFromSql<Order>(ordersSql).ToList();

					foreach (var mapping in manomanoOrderNopOrders)
					{
						var manomanoOrderId = mapping.ManoManoOrderId;
						var orderId = mapping.OrderId;
						// When several orders carry the same note, the first mapping row read wins
						// and the others are ignored.
						if (!nopOrderDic.ContainsKey(manomanoOrderId))
						{
							var order = orders.FirstOrDefault(o => o.Id == orderId);
							if (order != null)
							{
								nopOrderDic.Add(manomanoOrderId, order);
							}
						}
					}
				}
				msg.AppendLine("*********");
			}
			catch (Exception exc)
			{
				if (this.showDebugInfo)
					msg.AppendLine("Error: GetManoManoToManoManoMappingsForOrdersList: " + exc.Message);
				throw;
			}

			// The debug text lists each reference with its nop order id and is written once at the
			// end.
			if (this.showDebugInfo)
			{
				msg.AppendLine("*****nopOrderDic*****");
				foreach (var kvp in nopOrderDic)
				{
					msg.AppendLine(string.Format("{0}:{1}", kvp.Key, kvp.Value.Id));
				}
				this.Log(msg.ToString());
			}

			return nopOrderDic;
		}


		/// <summary>
		/// Builds a nop address from a marketplace address and attaches it to the customer, or
		/// returns a stored customer address with the same country, state, street lines, city, zip,
		/// company, email, fax and names. The phone is not compared, so an address that differs
		/// only in phone reuses the stored one. Returns null for a null address or an unknown
		/// customer.
		/// </summary>
		private Address ProcessManoManoAddress(int customerId, contentOrderBilling_address manomanoAddress)
		{
			if (manomanoAddress == null)
				return null;


			var customer = this._customerService.GetCustomerById(customerId);
			if (customer == null)
				return null;

			Country nopCountry = null;
			if (!string.IsNullOrWhiteSpace(manomanoAddress.country_iso))
			{
				nopCountry = this._countryService.GetCountryByTwoLetterIsoCode(manomanoAddress.country_iso);
			}

			StateProvince nopState = null;
			if (nopCountry != null)
			{
				// The state is the first one listed for the country and is not matched against the
				// address.
				nopState = this._stateProvinceService.GetStateProvincesByCountryId(nopCountry.Id).FirstOrDefault();
			}

			if (this.showDebugInfo)
			{
				var sb = new StringBuilder();
				sb.AppendLine("Print Address Data:");
				sb.AppendLine($"Adresse1:{manomanoAddress.address_1}");
				sb.AppendLine($"Adresse2:{manomanoAddress.address_2}");
				sb.AppendLine($"Adresse3:{manomanoAddress.address_3}");
				sb.AppendLine($"City:{manomanoAddress.city}");
				sb.AppendLine($"country_iso:{manomanoAddress.country_iso}");
				sb.AppendLine($"country:{manomanoAddress.country}");
				sb.AppendLine($"email:{manomanoAddress.email}");
				sb.AppendLine($"Firstname:{manomanoAddress.firstname}");
				sb.AppendLine($"Lastname:{manomanoAddress.lastname}");
				sb.AppendLine($"phone:{manomanoAddress.phone}");
				sb.AppendLine($"zipcode:{manomanoAddress.zipcode}");
				this.Log(sb.ToString());
			}

			string street = manomanoAddress.address_1;
			string street2 = $"{manomanoAddress.address_2}{(string.IsNullOrWhiteSpace(manomanoAddress.address_3) ? "" : " " + manomanoAddress.address_3)}";
			if (_addressSettings.StreetAddress2Enabled == false)
			{
				street = string.Format("{0} {1}", street, street2).Trim();
				street2 = "";
			}

			Address nopAddress = new Address
			{
				Email = manomanoAddress.email,
				PhoneNumber = manomanoAddress.phone,
				City = manomanoAddress.city,
				Address1 = street,
				Address2 = street2,
				Country = nopCountry,
				CountryId = nopCountry?.Id,
				ZipPostalCode = manomanoAddress.zipcode,
				FirstName = manomanoAddress.firstname,
				LastName = manomanoAddress.lastname,

				StateProvince = nopState,
				StateProvinceId = nopState?.Id,
				Company = manomanoAddress.company
			};

			// Compares the built address field by field against the customer's stored addresses;
			// FaxNumber on the new address is never set, so only stored addresses without a fax
			// match.
			var existAddress = customer.Addresses.FirstOrDefault(a => a.CountryId == nopAddress.CountryId &&
				a.StateProvinceId == nopAddress.StateProvinceId &&
				a.Address1 == nopAddress.Address1 &&
				a.Address2 == nopAddress.Address2 &&
				a.City == nopAddress.City &&
				a.ZipPostalCode == nopAddress.ZipPostalCode &&
				a.Company == nopAddress.Company &&
				a.Email == nopAddress.Email &&
				a.FaxNumber == nopAddress.FaxNumber &&
				a.FirstName == nopAddress.FirstName &&
				a.LastName == nopAddress.LastName);

			if (existAddress != null)
				return existAddress;

			// The new address is inserted and then linked to the customer, so the next order with
			// the same data finds it.
			this._addressService.InsertAddress(nopAddress);
			customer.Addresses.Add(nopAddress);
			this._customerService.UpdateCustomer(customer);

			return nopAddress;
		}

		/// <summary>
		/// Gathers everything the new order needs: customer, currency and rate, the store's first
		/// language, both addresses, totals and shipping. Throws ArgumentException when the
		/// customer, a currency or a language cannot be found. products_price is taken as the
		/// subtotal including tax, while the subtotal without tax and the order tax are summed per
		/// line; OrderTotal is set only when total_price parses.
		/// </summary>
		protected virtual PlaceManoManoOrderContainter PrepareManoManoOrderDetails(ProcessManoManoRequest processManoManoRequest)
		{
			// Nop Order Details
			var result = new PlaceManoManoOrderContainter();

			//customer
			var customer = this._customerService.GetCustomerById(processManoManoRequest.CustomerId);
			result.Customer = customer;
			if (result.Customer == null)
				throw new ArgumentException("Customer not set");

			//affiliate
			result.AffiliateId = 0;


			//currency
			var primaryStoreCurrency = this._currencyService.GetCurrencyById(this._currencySettings.PrimaryStoreCurrencyId, true);

			// The customer currency is looked up by the primary currency's own code, so it is
			// normally the primary currency and the rate is 1. Only if that lookup fails does the
			// store's first currency apply; rates of 1.10 against 1.00 then give 1.10.
			var customerCurrency = this._currencyService.GetCurrencyByCode(primaryStoreCurrency.CurrencyCode, true);
			if (customerCurrency == null)
				customerCurrency = this._currencyService.GetAllCurrencies(false, storeId: processManoManoRequest.StoreId).FirstOrDefault();
			if (customerCurrency == null)
				throw new ArgumentException("customerCurrency: currency not set");

			var customerCurrencyCode = customerCurrency.CurrencyCode;
			var currencyRate = customerCurrency.Rate / primaryStoreCurrency.Rate;
			result.CustomerCurrencyCode = customerCurrencyCode;
			result.CustomerCurrencyRate = currencyRate;

			//language
			var customerLanguage = this._languageService.GetAllLanguages(false, storeId: processManoManoRequest.StoreId).FirstOrDefault();
			if (customerLanguage == null)
				throw new ArgumentException("customerLanguage: Language not set");
			result.CustomerLanguage = customerLanguage;

			var defaultShippingMethodName = "Shipping.PickUpInStore";
			result.BillingAddress = null;
			result.ShippingAddress = null;
			result.ManoManoOrder = processManoManoRequest.ManoManoOrder;
			// Shipping is resolved before billing; each goes through ProcessManoManoAddress, so
			// identical addresses share one stored row.
			if (processManoManoRequest.ManoManoOrder.shipping_address != null)
			{
				result.ShippingAddress = this.ProcessManoManoAddress(processManoManoRequest.CustomerId, processManoManoRequest.ManoManoOrder.shipping_address);
			}

			if (processManoManoRequest.ManoManoOrder.billing_address != null)
			{
				result.BillingAddress = this.ProcessManoManoAddress(processManoManoRequest.CustomerId, processManoManoRequest.ManoManoOrder.billing_address);
			}

			result.CheckoutAttributesXml = string.Empty;
			result.CheckoutAttributeDescription = string.Empty;


			//custom info
			result.CustomerTaxDisplayType = this._taxSettings.TaxDisplayType;


			#region products and shipping

			// Subtotal including tax and shipping including tax are taken as sent and parsed with
			// the invariant culture; unparseable values stay 0.
			decimal orderSubTotalInclTaxValue = decimal.Zero;
			if (!string.IsNullOrWhiteSpace(processManoManoRequest.ManoManoOrder.products_price))
			{
				decimal.TryParse(processManoManoRequest.ManoManoOrder.products_price, NumberStyles.Any, CultureInfo.InvariantCulture, out orderSubTotalInclTaxValue);
			}
			decimal orderSubTotalDiscountInclTaxValue = decimal.Zero;
			decimal shippingTotalInclTax = decimal.Zero;
			if (!string.IsNullOrWhiteSpace(processManoManoRequest.ManoManoOrder.shipping_price))
			{
				decimal.TryParse(processManoManoRequest.ManoManoOrder.shipping_price, NumberStyles.Any, CultureInfo.InvariantCulture, out shippingTotalInclTax);
			}

			decimal paymentAdditionalFeeInclTaxValue = decimal.Zero;
			decimal orderTaxTotal = decimal.Zero;
			decimal shippingTaxValue = decimal.Zero;
			decimal orderSubTotalExclTaxValue = decimal.Zero;
			decimal orderSubTotalDiscountExclTaxValue = decimal.Zero;
			decimal paymentAdditionalFeeExclTaxValue = decimal.Zero;

			string shippingMethodName = defaultShippingMethodName;
			foreach (var orderItem in processManoManoRequest.ManoManoOrder.products)
			{
				decimal priceInclTaxValue = decimal.Zero;
				if(!string.IsNullOrWhiteSpace(orderItem.price))
				{
					decimal.TryParse(orderItem.price, NumberStyles.Any, CultureInfo.InvariantCulture, out priceInclTaxValue);
				}
				var quantityValue = 0;
				if(!string.IsNullOrWhiteSpace(orderItem.quantity))
				{
					int.TryParse(orderItem.quantity, NumberStyles.Any, CultureInfo.InvariantCulture, out quantityValue);
				}


				// For example, price 10.00, quantity 3 and vat_rate 20 give 30.00 with tax and
				// 30.00/1.20 = 25.00 without, adding 5.00 to tax. A line without a parseable VAT
				// rate adds its full amount to the subtotal without tax and nothing to tax.
				decimal vat;
				if (!string.IsNullOrWhiteSpace(orderItem.vat_rate) &&
				decimal.TryParse(orderItem.vat_rate, NumberStyles.Any, CultureInfo.InvariantCulture, out vat))
				{
					var priceInclTax = Math.Round(priceInclTaxValue * quantityValue, 2);
					var priceExclTax = Math.Round(priceInclTax / (decimal.One + vat / 100), 2);
					orderSubTotalExclTaxValue = orderSubTotalExclTaxValue + priceExclTax;
					orderTaxTotal = orderTaxTotal + priceInclTax - priceExclTax;
				}
				else
					orderSubTotalExclTaxValue = orderSubTotalExclTaxValue + Math.Round(priceInclTaxValue * quantityValue, 2);

				// The shipping VAT rate comes from the first line that supplies a non-zero one;
				// later lines are not read once it is set.
				if (!string.IsNullOrWhiteSpace(orderItem.shipping_vat_rate) && shippingTaxValue == decimal.Zero)
				{
					decimal.TryParse(orderItem.shipping_vat_rate, NumberStyles.Any, CultureInfo.InvariantCulture, out shippingTaxValue);
				}
				// The last line that names a carrier sets the shipping method; with none, the
				// pick-up default above stays.
				if (!string.IsNullOrWhiteSpace(orderItem.carrier))
				{
					shippingMethodName = orderItem.carrier;
				}
			}

			// Shipping tax is split the same way: shipping of 6.00 at a rate of 20 gives 5.00
			// without tax and adds 1.00 to the order tax. With no rate, the amounts with and
			// without tax are equal.
			decimal shippingExclTaxValue = shippingTotalInclTax;
			if (shippingTaxValue > decimal.Zero)
			{
				shippingExclTaxValue = Math.Round(shippingTotalInclTax / (decimal.One + shippingTaxValue / 100), 2);
				orderTaxTotal = orderTaxTotal + shippingTotalInclTax - shippingExclTaxValue;
			}

			#endregion

			result.OrderSubTotalInclTax = orderSubTotalInclTaxValue;
			result.OrderSubTotalDiscountInclTax = orderSubTotalDiscountInclTaxValue;
			result.OrderSubTotalExclTax = orderSubTotalExclTaxValue;
			result.OrderSubTotalDiscountExclTax = orderSubTotalDiscountExclTaxValue;

			result.ShippingMethodName = shippingMethodName;
			result.ShippingRateComputationMethodSystemName = "Manomast";

			OrderStatus orderStatus;
			PaymentStatus paymentStatus;
			ShippingStatus shippingStatus;
			// Only the shipping status is taken from here; the caller computes order and payment
			// status itself.
			this.StpOrderStatus(processManoManoRequest.ManoManoOrder, out orderStatus, out paymentStatus, out shippingStatus);

			result.ShippingStatus = shippingStatus;

			result.OrderShippingTotalInclTax = shippingTotalInclTax;
			result.OrderShippingTotalExclTax = shippingExclTaxValue;

			result.PaymentAdditionalFeeInclTax = paymentAdditionalFeeInclTaxValue;
			result.PaymentAdditionalFeeExclTax = paymentAdditionalFeeExclTaxValue;

			result.OrderTaxTotal = orderTaxTotal;
			result.VatNumber = "";

			result.TaxRates = "";
			result.OrderDiscountAmount = orderSubTotalDiscountInclTaxValue;

			result.RedeemedRewardPoints = 0;
			result.RedeemedRewardPointsAmount = decimal.Zero;

			// When total_price is blank or does not parse, OrderTotal is not assigned in this
			// method.
			if (!string.IsNullOrWhiteSpace(processManoManoRequest.ManoManoOrder.total_price))
			{
				decimal orderTotalValue = decimal.Zero;
				if (decimal.TryParse(processManoManoRequest.ManoManoOrder.total_price, NumberStyles.Any, CultureInfo.InvariantCulture, out orderTotalValue))
				{
					result.OrderTotal = orderTotalValue;
				}
			}
			// The total is also copied back onto the request.
			processManoManoRequest.OrderTotal = result.OrderTotal;


			result.IsRecurringShoppingCart = false;


			return result;
		}

		/// <summary>
		/// Loads the whole queue table, including every store's rows.
		/// </summary>
		public virtual IList<ManoManoShipment> GetManoManoShipments()
		{
			return this._manomanoShipmentMapRepository.Table.ToList();
		}

		/// <summary>
		/// Delete ManoManoShipment
		/// </summary>
		/// <param name="manomanoShipment">ManoManoShipment</param>
		/// <remarks>this is not the shipment from nop commerce</remarks>
		public virtual void DeleteManoManoShipment(ManoManoShipment manomanoShipment)
		{
			if (manomanoShipment == null)
				throw new ArgumentNullException("manomanoShipment");

			// Deletes the queue row only; the nop shipment it points to is not touched.
			this._manomanoShipmentMapRepository.Delete(manomanoShipment);

			//event notification
			this._eventPublisher.EntityDeleted(manomanoShipment);
		}

		/// <summary>
		/// Inserts ManoManoShipment
		/// </summary>
		/// <param name="manomanoShipment">ManoManoShipment</param>
		/// <remarks>this is not the shipment from nop commerce</remarks>
		public virtual void InsertManoManoShipment(ManoManoShipment manomanoShipment)
		{
			if (manomanoShipment == null)
				throw new ArgumentNullException("manomanoShipment");

			// A shipment id is queued at most once; a second insert for the same id is ignored
			// without error.
			var manomanoExistShipment = this._manomanoShipmentMapRepository.Table.FirstOrDefault(es => es.ShipmentId == manomanoShipment.ShipmentId);
			if (manomanoExistShipment == null)
			{
				this._manomanoShipmentMapRepository.Insert(manomanoShipment);
				//event notification
				this._eventPublisher.EntityInserted(manomanoShipment);
			}
		}

		#region Eventon the system task
		/// <summary>
		/// Sends a refuse call for an imported order. Returns false when the order has no linking
		/// note, when its store's settings are disabled, or when the call returns null or error
		/// text. Only Enabled is checked here, not the credentials.
		/// </summary>
		public virtual bool RefuseOrder(Order order)
		{
			if(order == null)
				return false;

			var orderNoteTransaction = order.OrderNotes.FirstOrDefault(n =>
			n.Note.Contains(ORDER_NOTE_TRANSACTION_ID));
			if (orderNoteTransaction == null)
				return false;

			// Same prefix-skipping extraction as elsewhere: everything after the first 16
			// characters of the note.
			var orderRef = orderNoteTransaction.Note.Substring(ORDER_NOTE_TRANSACTION_ID.Length);
			if (string.IsNullOrWhiteSpace(orderRef))
				return false;

			var manomanoSettings = this._settingService.LoadSetting<ManoManoSettings>(order.StoreId);
			if (!manomanoSettings.Enabled)
				return false;

			string errorMsg = "";
			var updateOk = ManoManoHelper.RefuseOrder(manomanoSettings, orderRef, out errorMsg);
			if (updateOk == null || !string.IsNullOrWhiteSpace(errorMsg))
			{
				var msg = $"Ordering Error with Refuse for Manomano OrderID:{orderRef} Message:{errorMsg}";
				if (this.showDebugInfo)
					this.Log(msg);
				this.LogAndWriteToLog(msg);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Same checks as RefuseOrder, but the marketplace id is sent wrapped in a
		/// manomano_order_id= query string instead of as a bare reference.
		/// </summary>
		public virtual bool RefundOrder(Order order, decimal amount)
		{
			if (order == null)
				return false;

			var orderNoteTransaction = order.OrderNotes.FirstOrDefault(n =>
			n.Note.Contains(ORDER_NOTE_TRANSACTION_ID));
			if (orderNoteTransaction == null)
				return false;

			var orderRef = orderNoteTransaction.Note.Substring(ORDER_NOTE_TRANSACTION_ID.Length);
			if (string.IsNullOrWhiteSpace(orderRef))
				return false;

			var manomanoSettings = this._settingService.LoadSetting<ManoManoSettings>(order.StoreId);
			if (!manomanoSettings.Enabled)
				return false;

			var trackOrderingInfo = new StringBuilder();
			trackOrderingInfo.Append($"manomano_order_id={orderRef}");

			string errorMsg = "";
			var updateOk = ManoManoHelper.RefundOrder(manomanoSettings, trackOrderingInfo.ToString(), out errorMsg);
			if (updateOk == null || !string.IsNullOrWhiteSpace(errorMsg))
			{
				var msg = $"Ordering Error with Refuse for Manomano OrderID:{orderRef} Message:{errorMsg}";
				if (this.showDebugInfo)
					this.Log(msg);
				this.LogAndWriteToLog(msg);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Runs import, accept and tracking for every store, in that order; tracking runs only when
		/// the default-scope SendTrackNumber is set. A stale LastUpdated, more than 80 days old or
		/// in the future, is saved as now before any store runs. Otherwise LastUpdated is saved
		/// only if every step for every store returned true, so one failing store leaves it
		/// unchanged.
		/// </summary>
		public virtual void Sync()
		{
			ManoManoSettings manomanoSetting = _settingService.LoadSetting<ManoManoSettings>();

			var lastUpdated = DateTime.UtcNow;
			var days = (lastUpdated - manomanoSetting.LastUpdated).Days;
			if (days < 0 || days > 80)
			{
				manomanoSetting.LastUpdated = lastUpdated;
				_settingService.SaveSetting(manomanoSetting, x => x.LastUpdated);

			}


			var success = true;
			// Steps that fail do not stop the loop; later steps and stores still run and only the
			// final save is withheld.
			foreach (var store in _storeService.GetAllStores(true))
			{
				this.Log($"Start running orders for store #{store.Name}");
				var result = this.ProcessManoManoOrders(store);
				if (!result)
					success = false;
				this.Log($"Process orders for store #{store.Name} result #{result}");

				this.Log($"Start running canceling for store #{store.Name}");
				result = this.ProcessManoManoAccepting(store);
				if (!result)
					success = false;
				this.Log($"Process canceling for store #{store.Name} result #{result}");

				// Each store's own SendTrackNumber is checked again inside
				// ProcessManoManoShipping, so both settings must be on for tracking to be sent.
				if (manomanoSetting.SendTrackNumber)
				{
					this.Log($"Start running shipping for store #{store.Name}");
					result = this.ProcessManoManoShipping(store);
					if (!result)
						success = false;
					this.Log($"Process shipping for store #{store.Name} result #{result}");
				}
			}
			if (success)
			{
				// The same timestamp taken at the start is saved, so orders arriving during the
				// run fall after it.
				manomanoSetting.LastUpdated = lastUpdated;
				_settingService.SaveSetting(manomanoSetting, x => x.LastUpdated);

			}
		}
		#endregion
	}
}
