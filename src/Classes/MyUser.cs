using Newtonsoft.Json;
using System.Collections.Generic;

namespace LANTADEX.Classes
{
    public class MyUser
    {
        public int UserId { get; set; }
        public int UserTypeID { get; set; }
        public string PIN { get; set; }
        /// <summary>
        /// Interface language; 1 gives Latin texts. Login overwrites it from the first form.
        /// </summary>
        public int UIL { get; set; }
        public bool EditPrice { get; set; }
        public bool AllowDiscount { get; set; }
        /// <summary>
        /// HTML option markup, e.g. "&lt;option value=0&gt;Cash&lt;/option&gt;".
        /// </summary>
        public string PayTypes { get; set; }
        public string ReturnReasons { get; set; }
        public string ProfileX { get; set; }
        public string ManagerName { get; set; }
        public string StockName { get; set; }
        public string BortN { get; set; }
        public string DriverName { get; set; }
        public string OrgName { get; set; }
        public string OrgAddress { get; set; }
        public string OrgTaxID { get; set; }

        /// <summary>
        /// Reads the user from the first row of the login answer.
        /// </summary>
        public static MyUser Instance(dynamic json)
        {
            List<MyUser> x = JsonConvert.DeserializeObject<List<MyUser>>(json.ToString());
            return x[0];
        }
    }
}
