/*
 * Holds a single order that XmlSerializer reads from the order XML. Each public property maps to
 * the child element of the same name, and its backing field only stores what the serializer sets.
 * Amounts and the order time stay raw strings, so any parsing or culture handling is left to the
 * code that reads them. The addresses, the relay and the product lines are separate serializable
 * types.
 */
namespace MelveVo.Plugin.Misc.ManoManoConnector.Domain
{
    /// <summary>
    /// AnonymousType means the serializer matches this class by where it is used rather than by a
    /// schema type name. Here it is used as each "order" item of content.datas.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class ManoManoOrder
    {

        private string order_refField;

        private string statusField;

        private string order_timeField;

        /// <summary>
        /// Prices are kept as text, not decimals, so an empty or malformed amount cannot make
        /// deserialization fail. The problem shows up only when a caller converts the value.
        /// </summary>
        private string total_priceField;

        private string products_priceField;

        private string shipping_priceField;

        private string firstnameField;

        private string lastnameField;

        /// <summary>
        /// Billing and shipping reuse the same address type, so a field added to that type appears
        /// in both elements.
        /// </summary>
        private contentOrderBilling_address billing_addressField;

        private contentOrderBilling_address shipping_addressField;

        private contentOrderRelay relayField;

        private contentOrderProduct[] productsField;

        public string order_ref
        {
            get
            {
                return this.order_refField;
            }
            set
            {
                this.order_refField = value;
            }
        }

        public string status
        {
            get
            {
                return this.statusField;
            }
            set
            {
                this.statusField = value;
            }
        }

        public string order_time
        {
            get
            {
                return this.order_timeField;
            }
            set
            {
                this.order_timeField = value;
            }
        }

        public string total_price
        {
            get
            {
                return this.total_priceField;
            }
            set
            {
                this.total_priceField = value;
            }
        }

        public string products_price
        {
            get
            {
                return this.products_priceField;
            }
            set
            {
                this.products_priceField = value;
            }
        }

        public string shipping_price
        {
            get
            {
                return this.shipping_priceField;
            }
            set
            {
                this.shipping_priceField = value;
            }
        }

        public string firstname
        {
            get
            {
                return this.firstnameField;
            }
            set
            {
                this.firstnameField = value;
            }
        }

        public string lastname
        {
            get
            {
                return this.lastnameField;
            }
            set
            {
                this.lastnameField = value;
            }
        }

        public contentOrderBilling_address billing_address
        {
            get
            {
                return this.billing_addressField;
            }
            set
            {
                this.billing_addressField = value;
            }
        }

        public contentOrderBilling_address shipping_address
        {
            get
            {
                return this.shipping_addressField;
            }
            set
            {
                this.shipping_addressField = value;
            }
        }

        public contentOrderRelay relay
        {
            get
            {
                return this.relayField;
            }
            set
            {
                this.relayField = value;
            }
        }

        /// <summary>
        /// Products are read from a "products" wrapper whose children are each named "product". If
        /// the wrapper element is absent, the setter is never called and the array stays null
        /// rather than empty.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("product", IsNullable = false)]
        public contentOrderProduct[] products
        {
            get
            {
                return this.productsField;
            }
            set
            {
                this.productsField = value;
            }
        }
    }
}
