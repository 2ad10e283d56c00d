/*
 * Reads and writes string values in the app-wide Application.Current.Properties store.
 */
using Xamarin.Forms;
using LANTADEX.Classes;
using LANTADEX.Popups;

namespace LANTADEX
{
    public partial class Instance
    {
        public static void PropSave(string name, string value)
        {
            Application.Current.Properties[name] = value;
        }

        /// <summary>
        /// A missing key or a null value both return an empty string, because the catch covers
        /// both.
        /// </summary>
        public static string PropRead(string name)
        {
            try
            {
                return Application.Current.Properties[name].ToString();
            }
            catch 
            {
                return string.Empty;
            }
        }

    }
}
