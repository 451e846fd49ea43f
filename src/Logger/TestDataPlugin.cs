/*
 * Decides whether the plugin is registered for the current store and exposes the result through
 * public fields. The constructor calls RefreshRegister, which resets every flag, reads a serial
 * from settings and, unless the serial is one of two special values, passes it to DecodingSerial.
 * That method may first strip a dated header from the serial. It then compares the remaining
 * serial with a code derived from each store's URL host through Xor and CheckAutorize, and falls
 * back to the current request host if no store matches.
 */
using System;
using System.Linq;
using Nop.Core;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Misc.ManoManoConnector.Logger
{
    public class TestDataPlugin
    {
        #region Constructor & Private properties

        public TestDataPlugin()
        {
            RefreshRegister();
        }

        /// <summary>
        /// Holds the trimmed serial set by RefreshRegister, which DecodingSerial then reads, so
        /// this field must be set before that method runs.
        /// </summary>
        private string ed;

        #endregion

        #region properties

        public string StoreUrl;
        public bool IsRegisted;
        public bool IsArsUa;
        public bool IsExpired;
        public string ErrorMessage = "";
        #endregion

        #region Utilities

        /// <summary>
        /// Can be called again after settings change, because every flag is cleared first and a
        /// previous result never carries over.
        /// </summary>
        public void RefreshRegister()
        {
            StoreUrl = "";
            IsRegisted = false;
            IsArsUa = false;
            IsExpired = false;
            ErrorMessage = "";
            var setgingService = EngineContext.Current.Resolve<ISettingService>();
            if (setgingService == null)
                return;

            var serialNumber = setgingService.GetSettingByKey<string>(PluginLog.SystemName3);
            if (string.IsNullOrWhiteSpace(serialNumber))
                serialNumber = "";
            ed = serialNumber.Trim();

            // For either of these two values, the method returns with every flag still false and
            // no error message.
            if (ed.Equals("SERIAL_PLACEHOLDER_1"))
                return;

            if (ed.Equals("SERIAL_PLACEHOLDER_2"))
                return;

            DecodingSerial();
        }

        private string GetShouldRegistedHost(string storeUrl)
        {
            var url = (storeUrl ?? "localhost").Trim().ToLower();

            if (url.StartsWith("/"))
            {
                url = url.Substring(1);
            }

            url = url.Replace("http://", "").Replace("https://", "");
            if (url.EndsWith("/"))
                url = url.Substring(0, url.Length - 1);

            if (url.EndsWith(".myshopify.com"))
            {
                IsRegisted = true;
                IsArsUa = true;
            }

            if(url.StartsWith("www."))
                url = url.Substring(4, url.Length - 4);
            if (String.IsNullOrEmpty(url))
                url = "localhost";
            return url.Trim();
        }

        private void DecodingSerial()
        {
            #region Serial check

            var serial = ed;

            string prefix = string.Empty;

            // An empty serial skips the header parsing and still goes through the store comparison
            // below, with an empty prefix.
            if (!string.IsNullOrWhiteSpace(serial))
            {
                //检查日期类型
                if (serial.StartsWith("auto") && serial.Length >= 12)
                {
                    // A header is looked for only in serials that start with "auto" and are at
                    // least 12 characters long. Characters 10 and 11 pick the kind. Any other kind
                    // falls through to the plain comparison using the whole serial.
                    var type = serial.Substring(10, 2);
                    if (type.Equals("ea") || type.Equals("eb"))
                    {
                        int days = 0, months = 0, years = 0;
                        if (int.TryParse(serial.Substring(2, 2), out days) &&
                            int.TryParse(serial.Substring(4, 2), out months) &&
                            int.TryParse(serial.Substring(6, 4), out years))
                        {
                            if (days == 0 || months == 0 || years == 0)
                            {
                                IsRegisted = false;
                                ErrorMessage = "EX100:Error serial number ,please check your serial number! EX100, ref: error serial number";
                            }
                            else
                            {
                                days -= 36;
                                months -= 32;
                                years -= 4136;
                                DateTime? ed = null;
                                try
                                {
                                    ed = new DateTime(years, months, days);
                                }
                                catch
                                {
                                    ed = null;
                                }

                                if (ed == null)
                                {
                                    ErrorMessage =
                                        "EX103:Error serial number ,please check your serial number! EX103, Ref:Unknown Date";
                                    IsRegisted = false;
                                }
                                else
                                {
                                    DateTime edd = ed.Value;
                                    edd = edd.AddYears(1);
                                    if (edd.AddDays(2) < PluginLog.NopCommerceReleaseDate)
                                    {
                                        ErrorMessage = "Serial is expired";
                                        IsRegisted = false;
                                        IsExpired = true;
                                    }
                                    else
                                    {
                                        if (type.Equals("eb"))
                                        {
                                            IsRegisted = true;

                                            var storeService = EngineContext.Current.Resolve<IStoreService>();
                                            var lists = storeService.GetAllStores();
                                            var lis = lists.FirstOrDefault();

                                            if (lis != null && !string.IsNullOrWhiteSpace(lis.Url))
                                            {
                                                StoreUrl = lis.Url;
                                                return;
                                            }
                                        }

                                        serial = serial.Substring(12);
                                        prefix = ed.Value.ToString("d");
                                    }
                                }


                            }

                        }
                        else
                        {
                            IsRegisted = false;
                            ErrorMessage = "Error serial number ,please check your serial number!";
                        }


                    }

                }
            }

            //检查序列号
            var stores = EngineContext.Current.Resolve<IStoreService>().GetAllStores();
            // Each store with a non-empty URL is tried in turn. The first host whose derived code
            // matches sets IsRegisted and stops the loop, leaving StoreUrl at that host. Otherwise
            // StoreUrl holds the last host tried.
            foreach (var store in stores)
            {
                if (!string.IsNullOrWhiteSpace(store.Url))
                {
                    StoreUrl = GetShouldRegistedHost(store.Url);
                    if (CheckAutorize(StoreUrl.ToCharArray(), serial, prefix))
                    {
                        IsRegisted = true;
                        break;
                    }
                }

            }

            // Only when no store has matched, the host of the current request (the non-SSL form)
            // is normalized and tried the same way. StoreUrl then holds that host whether or not
            // it matches.
            if (!IsRegisted)
            {
                var host = EngineContext.Current.Resolve<IWebHelper>().GetStoreHost(false);
                StoreUrl = GetShouldRegistedHost(host);
                if (CheckAutorize(StoreUrl.ToCharArray(), serial, prefix))
                {
                    IsRegisted = true;
                }

            }

            #endregion 
        }

        /// <summary>
        /// Builds a digit string as long as str. Each character is XORed with the key character at
        /// the same index, or with 70 once the key runs out, and only the last decimal digit of the
        /// result is kept. For example, 'a' (97) with 'b' (98) gives 3, so "3" is appended. Key
        /// characters beyond the length of str are never used.
        /// </summary>
        private string Xor(char[] str, char[] key)
        {
            var sb = new System.Text.StringBuilder();
            short i = 0;
            while (i < str.Length)
            {
                int b;
                if (i < key.Length)
                    b = str[i] ^ key[i];
                else
                    b = str[i] ^ 70;
                // For char operands b is never negative, so the last character of its string form
                // is always a digit.
                sb.Append(b.ToString().Last());

                i++;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Derives the expected code from the host twice, using the prefix followed by each of the
        /// two key strings. The serial is accepted if it equals either code, ignoring case.
        /// </summary>
        private bool CheckAutorize(char[] str, string serial, string prefix)
        {
            if (Xor(str, (prefix + PluginLog.SystemName2).ToCharArray()).Equals(serial, StringComparison.InvariantCultureIgnoreCase))
                return true;
            if (Xor(str, (prefix + PluginLog.SystemName2All).ToCharArray()).Equals(serial, StringComparison.InvariantCultureIgnoreCase))
                return true;
            return false;
        }

        #endregion
    }
}
