/*
 * Root of the order response XML: an element named "content" with no namespace. It carries a code
 * and a message alongside the orders, which XmlSerializer fills from a "datas" element whose
 * children are each "order".
 */
namespace MelveVo.Plugin.Misc.ManoManoConnector.Domain
{
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class content
    {

        private string codeField;

        private string messageField;

        private ManoManoOrder[] datasField;

        public string code
        {
            get
            {
                return this.codeField;
            }
            set
            {
                this.codeField = value;
            }
        }

        public string message
        {
            get
            {
                return this.messageField;
            }
            set
            {
                this.messageField = value;
            }
        }

        /// <summary>
        /// If "datas" is missing, this array stays null, so readers must check it before looping.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("order", IsNullable = false)]
        public ManoManoOrder[] datas
        {
            get
            {
                return this.datasField;
            }
            set
            {
                this.datasField = value;
            }
        }
    }
}
