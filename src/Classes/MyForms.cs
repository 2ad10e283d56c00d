/*
 * Form entries are read from JSON, and each one can produce a Xamarin.Forms Button styled from its
 * caption, hex colour and visibility.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Xamarin.Forms;

namespace LANTADEX.Classes
{
    public class MyForms
    {
        public class Item
        {
            public int ID { get; set; }
            public int IDx { get; set; }
            public string Caption { get; set; }
            public string LinkUrl { get; set; }
            public string ButtonColor { get; set; }
            public bool Visible { get; set; }
            public int OrderN { get; set; }
            public int UIL { get; set; }
            /// <summary>
            /// Every read creates a new Button. Its BindingContext is the Item itself, letting a
            /// click handler reach ID, LinkUrl and the other fields through the button.
            /// </summary>
            public Button Button
            {
                get
                {
                    var x = new Button();
                    x.Text = Caption;
                    x.BackgroundColor = Color.FromHex(ButtonColor);                   
                    x.CornerRadius = 10;
                    x.HeightRequest = 40;
                    x.BindingContext = this;
                    x.IsVisible = Visible;
                    return x;
                }
            }
            public override string ToString()
            {
                // The text is the caption plus its visibility, e.g. "Sales   IsVisible = True".
                return this.Caption + "   IsVisible = " + this.Visible.ToString();
            }
        }
        public static List<Item> Instance(dynamic json)
        {
            return JsonConvert.DeserializeObject<List<Item>>(json.ToString());
        }

    }
}
