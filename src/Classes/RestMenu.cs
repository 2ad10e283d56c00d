/*
 * Menu items are read from JSON. When the user's UIL is 1, their names, groups, categories and
 * units are passed through ToLatin before the list is returned. Each item can show its price and
 * load an icon image from local storage.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;

namespace LANTADEX.Classes
{
    public class RestMenu
    {
        public class Item
        {
            public int GoodsAccID { get; set; }
            public string BarCode { get; set; }
            public string GoodsName { get; set; }
            public string CategoryName { get; set; }
            public string GroupName { get; set; }
            public string UnitName { get; set; }
            public decimal Price { get; set; }
            public Boolean hasIcon { get; set; }
            public string PriceString
            {
                get
                {
                    // A zero price gives empty text; otherwise the price is in N2 with the lari
                    // sign and three spaces.
                    return this.Price == decimal.Zero ? "" : this.Price.ToString("N2") + " ₾   ";
                }
            }
            /// <summary>
            /// Icons are files named by BarCode under LocalApplicationData/Icons. The file is
            /// opened anew each time the image loads, and the image closes it. A missing or
            /// unopenable file still returns a source whose stream is null.
            /// </summary>
            public ImageSource Photo()
            {
                // Items without an icon get no source at all, unlike items whose icon file cannot
                // be opened.
                if (!this.hasIcon) return null;
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Icons");
                string file = Path.Combine(folder, this.BarCode);
                return ImageSource.FromStream(() =>
                {
                    FileStream imageStream = null;
                    try { imageStream = new FileStream(file, FileMode.Open, FileAccess.Read); } catch (Exception) { }
                    return imageStream;
                });
            }

        }
        public static List<Item> Instance(dynamic json)
        {
            List<Item> x = JsonConvert.DeserializeObject<List<Item>>(json.ToString());
            // Transliteration changes the items in place, before any caller sees them.
            if (LANTADEX.Instance.User.UIL == 1)
            {
                foreach (Item m in x)
                {
                    m.GoodsName = LANTADEX.Instance.ToLatin(m.GoodsName);
                    m.GroupName = LANTADEX.Instance.ToLatin(m.GroupName);
                    m.CategoryName = LANTADEX.Instance.ToLatin(m.CategoryName);
                    m.UnitName = LANTADEX.Instance.ToLatin(m.UnitName);
                }
            }
            return x;

        }
    }
}
