/*
 * Empty, so a relay element deserializes without keeping any of its content.
 */
namespace MelveVo.Plugin.Misc.ManoManoConnector.Domain
{
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class contentOrderRelay
    {
    }
}
