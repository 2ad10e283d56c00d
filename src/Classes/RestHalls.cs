/*
 * Halls are read from JSON, and each hall's Printers text holds XML whose root children describe
 * printers. HallPrinters parses that XML into Printer objects on every call. DefaultPrinter picks
 * the printer with CatID "0".
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Linq;

namespace LANTADEX.Classes
{
    public class RestHalls
    {
        public class Item
        {
            public int ID { get; set; }
            public string HallName { get; set; }
            public Decimal RESp { get; set; }
            public int MenuID { get; set; }
            public int OrdN { get; set; }
            public string Printers { get; set; }
            public List<Printer> HallPrinters()
            {
                var x = new List<Printer>();
                try
                {
                    var xd = new XmlDocument();
                    // Without a resolver the XML loader fetches no external entities or DTDs.
                    xd.XmlResolver = null;
                    xd.LoadXml(this.Printers);
                    // If loading fails or a root child is not an element, the printers gathered so
                    // far are returned, possibly none.
                    foreach(XmlElement m in xd.DocumentElement.ChildNodes)
                    {
                        x.Add(new Printer(m));
                    }
                }
                catch
                {
                }
                return x;
            }
            public Printer DefaultPrinter()
            {
                // Null when no printer has CatID "0".
                return this.HallPrinters().FirstOrDefault(i => i.CatID == "0");
            }
        }
        public class Printer
        {
            public string CatID;
            public string CatName;
            public string Address = null;
            public int Port = 0;
            /// <summary>
            /// The Printer element text is "address,port", e.g. "prn1,9100" gives Address "prn1"
            /// and Port 9100. The first block stops at the first missing tag, leaving that field
            /// and later ones at their defaults. The port is read separately, so a missing or
            /// non-numeric port leaves Port 0 while Address is kept.
            /// </summary>
            public Printer(XmlElement x)
            {
                string str = null;
                try
                {
                    this.CatID = x.GetElementsByTagName("CatID").Item(0).InnerText;
                    this.CatName = x.GetElementsByTagName("CatName").Item(0).InnerText;                    
                    str = x.GetElementsByTagName("Printer").Item(0).InnerText;
                    this.Address = str.Split(',')[0];
                }
                catch 
                {
                }
                try
                {
                    this.Port = Convert.ToInt32(str.Split(',')[1]);
                }
                catch 
                {
                }
                
                
            }

        }

        public static List<Item> Instance(dynamic json)
        {
            return JsonConvert.DeserializeObject<List<Item>>(json.ToString());
        }
    }
}
