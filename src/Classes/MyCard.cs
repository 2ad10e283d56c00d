/*
 * Turns JSON into a list of Item rows and exposes display-ready values for each row. Instance
 * converts its argument to text and hands it to Newtonsoft.Json. Each Item then recomputes a
 * formatted date, account label, signed amount, balance text and two flags from its nullable
 * fields on every read, storing nothing.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LANTADEX.Classes
{
    public class MyCard
    {

        /// <summary>
        /// Calls ToString on the argument, so it accepts either a JSON string or a parsed token; a
        /// null argument throws before deserialization starts.
        /// </summary>
        public static List<Item> Instance(object json)
        {
            return JsonConvert.DeserializeObject<List<Item>>(json.ToString());
        }

        public class Item
        {
            public int N { get; set; }
            public string Account { get; set; }
            public DateTime? FormDate { get; set; }
            public decimal? DebitGEL { get; set; }
            public decimal? CreditGEL { get; set; }
            public decimal? SaldoGEL { get; set; }

            public string DateString { get {
                    try
                    {
                        // A null FormDate yields null, not an empty string; the day and month-name
                        // format follows the current culture.
                        return FormDate?.ToString("d MMMM");
                    }
                    catch
                    {
                        return "";
                    }
                } }

            public string AccountName
            {
                get
                {
                    try
                    {
                        // A null Account throws here, and the catch returns a fixed fallback
                        // label.
                        return Account.ToString(); 
                    }
                    catch 
                    {
                        return "ნაშთი პერიოდის დასაწყისისთვის";
                    }
                }
            }

            public string Amount {
                get
                {
                    int sign = -1;

                    // Debit is checked first, so a row with both sides positive shows only the
                    // debit; a null value compares false and falls through.
                    try
                    {
                        if (DebitGEL > 0)
                            return DebitGEL?.ToString("N2");
                    }
                    catch
                    {
                    }

                    try
                    {
                        if (CreditGEL > 0)
                            return (CreditGEL * sign)?.ToString("N2");
                    }
                    catch
                    {
                    }
                    return "";
                }
                
            }

            public bool isCredit
            {
                get
                {
                    try
                    {
                        if (CreditGEL > 0)
                            return true;
                    }
                    catch
                    {
                    }
                    return false;
                }
            }

            public bool isNegSaldo
            {
                get
                {
                    try
                    {
                        if (SaldoGEL < 0)
                            return true;
                    }
                    catch
                    {
                    }
                    return false;
                }
            }

            public string Saldo
            {
                get
                {
                    try
                    {
                        // A null SaldoGEL returns null here; the catch's value is not used for it.
                        return SaldoGEL?.ToString("N2");
                    }
                    catch
                    {
                        return "0.00";
                    }
                }
            }

        }
    }
}
