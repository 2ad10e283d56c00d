/*
 * Static helpers shared across the app's pages. The alert methods all go through RootPage, which
 * is read from App.Current.MainPage on every call, so an alert appears on whatever page is current
 * at that moment. AppID joins a fixed key with the reversed TaxID and the reversed local date,
 * then hashes that text with SHA512; clsResult.Object sends the result with each request. The
 * static lists and selected items start null until something assigns them.
 */
using LANTADEX.Classes;
using LANTADEX.Popups;
using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Threading.Tasks;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;

namespace LANTADEX
{
    public partial class Instance
    {
        public static List<MyBuyPoints.Item> xBuyPoints;
        public static List<MyGoods.Item> xGoods106;
        public static List<MyGoods.Item> xGoods107;
        public static List<MyGoods.Item> xGoods108;
        public static List<MyPrices.Item> xPrices;
        public static List<MyForms.Item> xForms;
        public static List<RestHalls.Item> xHall;
        public static List<RestMenu.Item> xMenu;
        public static List<MyChatMembers.Item> xChatMembers;
        public static List<MyChatMessages.Item> xChatMessages;

        public static Page RootPage
        {
            get
            {
                return App.Current.MainPage;
            }
        }

        /// <summary>
        /// Returns true without prompting when the user has no PIN. The catch also returns true
        /// when User or its PIN is null, because Trim then throws. Otherwise it awaits PIN.Confirm
        /// and returns its answer.
        /// </summary>
        public static async Task<bool> CheckPIN()
        {
            try
            {
                if (string.IsNullOrEmpty(User.PIN.Trim())) return true;
            }
            catch 
            {
                return true;
            }

            return await PIN.Confirm(null);

        }

        /// <summary>
        /// Null text shows nothing and returns false; otherwise it returns true once the alert is
        /// dismissed.
        /// </summary>
        public static async Task<bool> Hint(string text)
        {
            if (text == null) return false;
            await RootPage.DisplayAlert("Debug Hint:", text, "OK");
            return true;
        }

        /// <summary>
        /// Returns false when no main page is set yet, and true once the alert is dismissed.
        /// </summary>
        public static async Task<bool> Show(string text)
        {
            if (RootPage == null) return false;
            await RootPage.DisplayAlert("ინფო", text, "კაი");
            return true;
        }

        /// <summary>
        /// Returns true once the alert closes, showing only the exception's message.
        /// </summary>
        public static async Task<bool> Error(Exception ex)
        {

            await RootPage.DisplayAlert("ვწუხვართ, მაგრამ:", ex.Message, "კაი");
            return true;
        }

        public static async Task<bool> Error(string text)
        {
            await RootPage.DisplayAlert("ვწუხვართ, მაგრამ", text, "კაი");
            return true;

        }

        /// <summary>
        /// Returns true for the first button and false for the second, as a two-button DisplayAlert
        /// does.
        /// </summary>
        public static async Task<bool> Ask(string question)
        {
            return await RootPage.DisplayAlert("კითხვა", question, "კი", "არა");
        }

        /// <summary>
        /// The numeric type ID is cast straight to enUserType, so a value with no matching member
        /// passes through unchanged.
        /// </summary>
        public static LANTADEX.enUserType UserType
        {
            get
            {
                return (enUserType)User.UserTypeID;
            }
        }

        public static MyBuyPoints.Item SelectedBuyPoint = null;
        public static RestHalls.Item SelectedHall = null;

        /// <summary>
        /// A null or empty number shows an error instead of dialing, and dialer failures are shown
        /// as error alerts rather than thrown.
        /// </summary>
        public static async void CallTo(string number)
        {
            if (string.IsNullOrEmpty(number))
            {
                await Error("საკონტაქტო ტელეფონის ნომერი არ არის გაწერილი");
                return;
            }

            try
            {
                PhoneDialer.Open(number);
            }
            catch (ArgumentNullException anEx)
            {
                await Error(anEx);
            }
            catch (FeatureNotSupportedException ex)
            {
                await Error(ex);
            }
            catch (Exception ex)
            {
                await Error(ex);
            }
        }

        

        #region Documents

        public static List<MyGoods.Item> DocGoods { get; set; }

        private static List<Classes.DocEdit> minimizedDocs;
        /// <summary>
        /// The getter creates the list on first read, so it never returns null; setting null makes
        /// the next read return a new empty list.
        /// </summary>
        public static List<Classes.DocEdit> MinimizedDocs
        {
            get
            {
                if (minimizedDocs == null) minimizedDocs = new List<Classes.DocEdit>();
                return minimizedDocs;
            }
            set
            {
                minimizedDocs = value;
            }
        }

        #endregion

        /// <summary>
        /// Returns the 64-byte digest as uppercase hex with two characters per byte, so byte 0x0A
        /// becomes "0A".
        /// </summary>
        public static string SHA512(string input)
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes(input);
            using (var hash = System.Security.Cryptography.SHA512.Create())
            {
                var hashedInputBytes = hash.ComputeHash(bytes);

                // Convert to text
                // StringBuilder Capacity is 128, because 512 bits / 8 bits in byte * 2 symbols for byte 
                var hashedInputStringBuilder = new System.Text.StringBuilder(128);
                foreach (var b in hashedInputBytes)
                    hashedInputStringBuilder.Append(b.ToString("X2"));
                return hashedInputStringBuilder.ToString();
            }
        }

        /// <summary>
        /// Today's local date is part of the hashed text, so the result changes when the date
        /// changes; TaxID "123" enters the text as "321".
        /// </summary>
        public static string AppID()
        {
            string k = "APP-KEY-PLACEHOLDER";
            string s = string.Format("{0}-{1}-{2}", k, StrReverse(TaxID), StrReverse(DateTime.Now.ToString("yyyyMMdd")));
            return SHA512(s);
        }
    }

}
