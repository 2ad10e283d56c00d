/*
 * Adds text helpers to Instance. StrReverse reverses a string and feeds AppID. ToLatin
 * transliterates Georgian letters into Latin letters and leaves every other character as it is.
 * The nested IImeiService interface declares a single GetImei method.
 */
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Net.Http;

namespace LANTADEX
{
    public partial class Instance
    {
        

        /// <summary>
        /// Walks from the last index down to 0, so "abc" gives "cba"; a null text throws at
        /// ToCharArray.
        /// </summary>
        static string StrReverse(string text)
        {
            char[] t = text.ToCharArray();
            string r = string.Empty;

            for (int i = t.Length - 1; i > -1 ; i--)
            {
                r += t[i].ToString();
            }
            return r;
        }

        public interface IImeiService
        {
            string GetImei();
        }

        /// <summary>
        /// Null or empty input returns an empty string. Each character is matched on its own, and a
        /// character with no case, such as a digit, a space or a Latin letter, keeps its original
        /// value in rep and is appended unchanged.
        /// </summary>
        public static string ToLatin(string val)
        {
            if (string.IsNullOrEmpty(val)) return string.Empty;
            string result = "";
            string rep = "";

            for (int i = 0; i < val.Length; i++)
            {
                // A one-character Substring takes one UTF-16 unit, which is enough here because
                // every Georgian letter matched below is a single unit.
                rep = val.Substring(i, 1);
                switch (rep)
                {
                    case "ა":
                        rep = "a";
                        break;
                    case "ბ":
                        rep = "b";
                        break;
                    case "გ":
                        rep = "g";
                        break;
                    case "დ":
                        rep = "d";
                        break;
                    case "ე":
                        rep = "e";
                        break;
                    case "ვ":
                        rep = "v";
                        break;
                    case "ზ":
                        rep = "z";
                        break;
                    // Several letters share one Latin result, so the output cannot be mapped back:
                    // თ and ტ both give "t", and the same happens for გ/ღ ("g"), კ/ყ ("k"), ჟ/ჯ
                    // ("j") and ჩ/ჭ ("ch").
                    case "თ":
                        rep = "t";
                        break;
                    case "ი":
                        rep = "i";
                        break;
                    case "კ":
                        rep = "k";
                        break;
                    case "ლ":
                        rep = "l";
                        break;
                    case "მ":
                        rep = "m";
                        break;
                    case "ნ":
                        rep = "n";
                        break;
                    case "ო":
                        rep = "o";
                        break;
                    case "პ":
                        rep = "p";
                        break;
                    case "ჟ":
                        rep = "j";
                        break;
                    case "რ":
                        rep = "r";
                        break;
                    case "ს":
                        rep = "s";
                        break;
                    case "ტ":
                        rep = "t";
                        break;
                    case "უ":
                        rep = "u";
                        break;
                    case "ფ":
                        rep = "f";
                        break;
                    case "ქ":
                        rep = "q";
                        break;
                    case "ღ":
                        rep = "g";
                        break;
                    case "ყ":
                        rep = "k";
                        break;
                    // Some letters expand to two Latin letters, so the output can be longer than
                    // the input; "შა" becomes "sha".
                    case "შ":
                        rep = "sh";
                        break;
                    case "ჩ":
                        rep = "ch";
                        break;
                    case "ც":
                        rep = "c";
                        break;
                    case "ძ":
                        rep = "dz";
                        break;
                    case "წ":
                        rep = "ts";
                        break;
                    case "ჭ":
                        rep = "ch";
                        break;
                    case "ხ":
                        rep = "x";
                        break;
                    case "ჯ":
                        rep = "j";
                        break;
                    case "ჰ":
                        rep = "h";
                        break;

                }
                result += rep;
            }
            return result;

        }

        
       
    }
}
