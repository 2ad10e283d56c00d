/*
 * Turns a JSON array of per-category targets into Item rows whose string properties show the
 * monthly target, performance and daily target with two decimals, plus performance as a rounded
 * percent of the monthly target.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace LANTADEX.Classes
{
    public class MyTargets
    {
        public class Item
        {
            public string Category { get; set; }
            /// <summary>Monthly target.</summary>
            public decimal MT { get; set; }
            /// <summary>Performed this month.</summary>
            public decimal MA { get; set; }
            /// <summary>Daily target.</summary>
            public decimal DT { get; set; }
            public string MTstring { get => this.MT.ToString("N2"); }
            public string MAstring { get => this.MA.ToString("N2"); }
            public string DTstring { get => this.DT.ToString("N2"); }
            /// <summary>
            /// Performance as a percent of the monthly target, e.g. 50 of 200 gives "25 %"; no
            /// target gives blank.
            /// </summary>
            public string PRstring
            {
                get
                {
                    if (this.MT == decimal.Zero) return string.Empty;
                    // Math.Round here rounds halves to even, so 25 of 200 gives 12.5 and shows "12
                    // %", not "13 %".
                    return Math.Round(this.MA * 100 / this.MT).ToString("N0") + " %";
                }
            }
        }
        public static List<Item> Instance(dynamic json)
        {
            // The argument's ToString text must be a JSON array of objects. Fields missing from
            // the JSON stay null or zero, so a missing MT leaves PRstring blank.
            return JsonConvert.DeserializeObject<List<Item>>(json.ToString());
        }
    }
}
