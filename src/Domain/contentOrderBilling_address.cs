/*
 * Describes one postal address inside an order; ManoManoOrder uses it for both the billing and the
 * shipping element. XmlSerializer maps each property to the child element of the same name. Every
 * value, including the postal code and the phone, is a plain string with no format or presence
 * check. An absent element simply leaves its property null.
 */
namespace MelveVo.Plugin.Misc.ManoManoConnector.Domain
{
    /// <summary>
    /// Declared as an anonymous type, so it is matched through the properties that use it rather
    /// than by its own type name in the XML.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class contentOrderBilling_address
    {

        private string lastnameField;

        private string firstnameField;

        private string companyField;

        /// <summary>
        /// The three address lines are stored separately in document order. Joining them, and
        /// skipping null or empty lines, is left to the reader.
        /// </summary>
        private string address_1Field;

        private string address_2Field;

        private string address_3Field;

        /// <summary>
        /// The zip code is a string, not a number, so leading zeros survive.
        /// </summary>
        private string zipcodeField;

        private string cityField;

        /// <summary>
        /// The country name and its ISO code are both stored as given, and nothing here checks that
        /// they agree.
        /// </summary>
        private string countryField;

        private string country_isoField;

        /// <summary>
        /// Phone and email are stored without any validation.
        /// </summary>
        private string phoneField;

        private string emailField;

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

        public string company
        {
            get
            {
                return this.companyField;
            }
            set
            {
                this.companyField = value;
            }
        }

        public string address_1
        {
            get
            {
                return this.address_1Field;
            }
            set
            {
                this.address_1Field = value;
            }
        }

        public string address_2
        {
            get
            {
                return this.address_2Field;
            }
            set
            {
                this.address_2Field = value;
            }
        }

        public string address_3
        {
            get
            {
                return this.address_3Field;
            }
            set
            {
                this.address_3Field = value;
            }
        }

        public string zipcode
        {
            get
            {
                return this.zipcodeField;
            }
            set
            {
                this.zipcodeField = value;
            }
        }

        public string city
        {
            get
            {
                return this.cityField;
            }
            set
            {
                this.cityField = value;
            }
        }

        public string country
        {
            get
            {
                return this.countryField;
            }
            set
            {
                this.countryField = value;
            }
        }

        public string country_iso
        {
            get
            {
                return this.country_isoField;
            }
            set
            {
                this.country_isoField = value;
            }
        }

        public string phone
        {
            get
            {
                return this.phoneField;
            }
            set
            {
                this.phoneField = value;
            }
        }

        public string email
        {
            get
            {
                return this.emailField;
            }
            set
            {
                this.emailField = value;
            }
        }
    }
}
