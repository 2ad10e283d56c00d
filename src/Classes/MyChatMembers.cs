/*
 * Chat member rows are read from JSON. Each row turns its Avator bytes into an image source for
 * display, building a new stream on every read.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;

namespace LANTADEX.Classes
{
    public class MyChatMembers
    {
        public class Item
        {
            public string Id { get; set; }
            public int ChatId { get; set; }
            public string ChatName { get; set; }
            public string Members { get; set; }
            public byte[] Avator { get; set; }
            public ImageSource AvatorImg { get
                {
                    // A null Avator makes the MemoryStream constructor throw; that is caught, so
                    // the property returns null instead of throwing.
                    try
                    {
                        Stream strm = new MemoryStream(Avator);
                        return ImageSource.FromStream(() => { return strm; });
                    }
                    catch
                    {
                    }
                    return null;
                }
            }

        }

        public static List<Item> Instance(dynamic json)
        {
            return JsonConvert.DeserializeObject<List<Item>>(json.ToString());
        }
    }
}
