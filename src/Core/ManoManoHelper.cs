/*
 * Calls the ManoMano web service by plain GET requests and turns each XML reply into a content
 * object. Every public method names one service method and hands its query text to CallManoMano,
 * which builds the address from the settings, sends it through one HttpClient shared by all calls,
 * and reads the reply with XmlSerializer. A reply whose code isn't "0", or any exception, gives
 * null with the reason in errorMsg, so callers must test for null.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Xml.Serialization;
using MelveVo.Plugin.Misc.ManoManoConnector.Domain;

namespace MelveVo.Plugin.Misc.ManoManoConnector.Core
{
    /// <summary>
    /// Calls ManoMano's web service
    /// </summary>
    public static class ManoManoHelper
    {
        #region Fields

        private const string LIVE_URL = "https://ws.monechelle.com/";
        private const string SANDBOX_URL = "https://ws.monechelle-test.com/";

        private static readonly HttpClient _httpClient = new HttpClient();

        #endregion

        #region Utilities

        /// <summary>
        /// Calls a method and parses the reply; null and errorMsg set on failure
        /// </summary>
        private static content CallManoMano(ManoManoSettings settings, string method, string parameters, out string errorMsg)
        {
            errorMsg = "";
            // A non-blank MANOMANO_API_URL variable overrides both built-in addresses, whatever
            // UseSandbox says.
            var url = Environment.GetEnvironmentVariable("MANOMANO_API_URL");
            if (string.IsNullOrWhiteSpace(url))
                url = settings.UseSandbox ? SANDBOX_URL : LIVE_URL;
            // The trailing slash is trimmed so "/?" doesn't double it; login and password are
            // escaped, null sent as empty, but method and parameters go in as given.
            url = $"{url.TrimEnd('/')}/?login={Uri.EscapeDataString(settings.Login ?? "")}&password={Uri.EscapeDataString(settings.Password ?? "")}&method={method}&{parameters}";

            try
            {
                // Blocks until the reply arrives; network errors and non-success HTTP statuses
                // throw and land in the catch below.
                var reply = _httpClient.GetStringAsync(url).GetAwaiter().GetResult();
                content result;
                using (var reader = new StringReader(reply))
                    result = (content)new XmlSerializer(typeof(content)).Deserialize(reader);

                // Only a code of "0" is success; any other code is reported together with the
                // service's message.
                if (result.code != "0")
                {
                    errorMsg = $"Error {result.code}: {result.message}";
                    return null;
                }
                return result;
            }
            catch (Exception exc)
            {
                errorMsg = exc.Message;
                return null;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the orders placed since the last update
        /// </summary>
        public static content GetLastOrders(ManoManoSettings settings, out string errorMsg)
        {
            // date_from is LastUpdated in the invariant yyyy-MM-ddTHH:mm:ss pattern, with no time
            // zone.
            return CallManoMano(settings, "get_orders", "date_from=" + settings.LastUpdated.ToString("s", CultureInfo.InvariantCulture), out errorMsg);
        }

        public static content AcceptOrder(ManoManoSettings settings, string orderRef, out string errorMsg)
        {
            return CallManoMano(settings, "accept_order", "order_ref=" + Uri.EscapeDataString(orderRef), out errorMsg);
        }

        public static content RefuseOrder(ManoManoSettings settings, string orderRef, out string errorMsg)
        {
            return CallManoMano(settings, "refuse_order", "order_ref=" + Uri.EscapeDataString(orderRef), out errorMsg);
        }

        /// <param name="parameters">Query of the shipping: manomano_order_id, tracking_code, tracking_url, carrier, products, shipped_at</param>
        public static content CreateShipping(ManoManoSettings settings, string parameters, out string errorMsg)
        {
            // The query goes in unescaped, so callers must escape each value and join the pairs
            // with &.
            return CallManoMano(settings, "create_shipping", parameters, out errorMsg);
        }

        /// <param name="parameters">Query of the refund: manomano_order_id</param>
        public static content RefundOrder(ManoManoSettings settings, string parameters, out string errorMsg)
        {
            return CallManoMano(settings, "create_refund", parameters, out errorMsg);
        }

        #endregion
    }
}
