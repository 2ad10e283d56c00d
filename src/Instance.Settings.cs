/*
 * Holds the static connection settings and the URL pattern that clsResult.Object fills in, plus a
 * helper that opens a web address in the system browser.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

using Xamarin.Essentials;
using System.Net.Http;
using System.Security.Cryptography;

namespace LANTADEX
{
    public partial class Instance
    {
        public const string ServiceDefault = "https://services.example/v007/api.ashx";
        public static string ServiceDomain = string.Empty;
        public static bool AutoLogin = false;

        public static string AppVersion = "10.2.3";
        public static string AppBuild = "Anniversary 10";
        public static string TaxID = string.Empty;
        public static string IMEI = string.Empty;

        /// <summary>
        /// When no domain is set, it stores ServiceDefault in ServiceDomain. The pattern's four
        /// slots take TaxID, IMEI, the command number and p.
        /// </summary>
        public static string ServiceUrl()
        {
            if (string.IsNullOrEmpty(ServiceDomain)) ServiceDomain = ServiceDefault;
            return ServiceDomain + "?tax={0}&imei={1}&iud={2}&p={3}";
        }

        public static string AppPublished()
        {
            return DateTime.Now.ToString("yyyy-MM-dd") + " v006";
        }

        public static async void GoToUrl(string url)
        {
            if (!url.StartsWith("http://") && !url.StartsWith("https://"))
                url = "http://" + url;

            try
            {
                await Browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
            }   
            catch (ArgumentNullException)
            {
            }
            catch (UriFormatException)
            {
                await Error("ვებ-გვერდის მისამართის ფორმატი არ არის სწორი" + Environment.NewLine + url);
            }
            catch (Exception)
            {
            }
        }

        public static Dictionary<string, string> xTemp = new Dictionary<string, string>();
    }
}
