/*
 * Carries, with no behaviour of its own, everything prepared for turning a ManoMano order into a
 * store order: the customer with their language, tax display and currency, the billing and
 * shipping addresses, the shipping choice, the checkout attributes, and the subtotal, shipping,
 * payment fee, tax, discount, reward-point and total amounts, next to the ManoManoOrder they came
 * from. Amounts come in including-tax and excluding-tax pairs where both exist.
 */
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Tax;

namespace MelveVo.Plugin.Misc.ManoManoConnector.Domain
{
    /// <summary>
    /// Represents the details of a ManoMano order prepared for the store order
    /// </summary>
    public class PlaceManoManoOrderContainter
    {
        /// <summary>
        /// Nothing here sets or reads this flag, so what it means rests with the code that fills
        /// the container.
        /// </summary>
        public bool Error { get; set; }

        public Customer Customer { get; set; }

        public Language CustomerLanguage { get; set; }

        public int AffiliateId { get; set; }

        public TaxDisplayType CustomerTaxDisplayType { get; set; }

        public string CustomerCurrencyCode { get; set; }

        public decimal CustomerCurrencyRate { get; set; }

        public Address BillingAddress { get; set; }

        public Address ShippingAddress { get; set; }

        public ManoManoOrder ManoManoOrder { get; set; }

        public ShippingStatus ShippingStatus { get; set; }

        public string ShippingMethodName { get; set; }

        public string ShippingRateComputationMethodSystemName { get; set; }

        public bool PickupInStore { get; set; }

        public bool IsRecurringShoppingCart { get; set; }

        public string CheckoutAttributeDescription { get; set; }

        /// <summary>
        /// The attributes are kept as an XML string beside their readable description above.
        /// </summary>
        public string CheckoutAttributesXml { get; set; }

        public decimal OrderSubTotalInclTax { get; set; }

        public decimal OrderSubTotalExclTax { get; set; }

        public decimal OrderSubTotalDiscountInclTax { get; set; }

        public decimal OrderSubTotalDiscountExclTax { get; set; }

        public decimal OrderShippingTotalInclTax { get; set; }

        public decimal OrderShippingTotalExclTax { get; set; }

        public decimal PaymentAdditionalFeeInclTax { get; set; }

        public decimal PaymentAdditionalFeeExclTax { get; set; }

        public decimal OrderTaxTotal { get; set; }

        public string VatNumber { get; set; }

        public string TaxRates { get; set; }

        public decimal OrderDiscountAmount { get; set; }

        /// <summary>
        /// The points are counted as a whole number, while the next property holds their money
        /// value.
        /// </summary>
        public int RedeemedRewardPoints { get; set; }

        public decimal RedeemedRewardPointsAmount { get; set; }

        public decimal OrderTotal { get; set; }
    }
}
