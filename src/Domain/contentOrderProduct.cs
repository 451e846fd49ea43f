/*
 * Maps one product element of a ManoMano order reply for XmlSerializer. Every value, even price,
 * quantity and the VAT rates, stays a string, so callers must parse numbers themselves with a
 * culture matching the reply's format.
 */
namespace MelveVo.Plugin.Misc.ManoManoConnector.Domain
{
    /// <summary>
    /// AnonymousType lets the serializer match an element declared inline under its parent, with no
    /// type name of its own.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class contentOrderProduct
    {

        /// <summary>
        /// Plain backing fields; the serializer uses the public property names below as element
        /// names.
        /// </summary>
        private string skuField;

        private string titleField;

        private string priceField;

        private string quantityField;

        private string vat_rateField;

        private string shipping_vat_rateField;

        private string carrierField;

        public string sku
        {
            get
            {
                return this.skuField;
            }
            set
            {
                this.skuField = value;
            }
        }

        public string title
        {
            get
            {
                return this.titleField;
            }
            set
            {
                this.titleField = value;
            }
        }

        /// <summary>
        /// An element missing from the reply leaves its property null, so any parsing must handle
        /// null.
        /// </summary>
        public string price
        {
            get
            {
                return this.priceField;
            }
            set
            {
                this.priceField = value;
            }
        }

        public string quantity
        {
            get
            {
                return this.quantityField;
            }
            set
            {
                this.quantityField = value;
            }
        }

        public string vat_rate
        {
            get
            {
                return this.vat_rateField;
            }
            set
            {
                this.vat_rateField = value;
            }
        }

        public string shipping_vat_rate
        {
            get
            {
                return this.shipping_vat_rateField;
            }
            set
            {
                this.shipping_vat_rateField = value;
            }
        }

        public string carrier
        {
            get
            {
                return this.carrierField;
            }
            set
            {
                this.carrierField = value;
            }
        }
    }
}
