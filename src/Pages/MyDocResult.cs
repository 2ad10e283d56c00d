/*
 * Builds a document result from JSON text holding an array by copying the first entry's ID and
 * name; null input keeps the defaults.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Xamarin.Forms;

namespace LANTADEX.Pages
{
    public class MyDocResult
    {
        public MyDocResult(object json)
        {
            if (json == null) return;
            var d = JsonConvert.DeserializeObject<List<MyDocResult>>(json.ToString());
            // Only the first array element is read; any later entries are ignored.
            DocID = d[0].DocID;
            DocN = d[0].DocN;
        }
        public int DocID { get; set; }
        public string DocN { get; set; }
    }
}
