/*
 * Wraps a server call in one result shape: a success flag, a message and a raw result object taken
 * from the JSON reply. Object checks connectivity, adds the AppID hash to the form fields and
 * posts them to the URL built from ServiceUrl. Offline state, network failures and non-OK statuses
 * become unsuccessful results instead of exceptions. Table and Value then read the result as rows.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System;
using Xamarin.Essentials;
using System.Threading.Tasks;
using System.Net.Http;
using static LANTADEX.Instance;
using System.Net;
using System.Data;


public class clsResult
{
    public bool Successed { get; set; }
    public string Message { get; set; }

    /// <summary>
    /// Maps the JSON "Result" field. Newtonsoft turns an object or array there into a JToken, whose
    /// ToString gives back the JSON text that Table parses.
    /// </summary>
    [JsonProperty(PropertyName = "Result")]
    public Object Items { get; set; }

    // One client for every request, so connections are reused instead of piling up.
    private static readonly HttpClient Client = new HttpClient();

    /// <summary>
    /// The shorter overloads fill in an empty p and an empty field dictionary.
    /// </summary>
    public static async Task<clsResult> Object(LANTADEX.enUrlCommand iud)
    {
        return await Object(iud, string.Empty).ConfigureAwait(false);
    }

    public static async Task<clsResult> Object(LANTADEX.enUrlCommand iud, string p)
    {
        return await Object(iud, p, new Dictionary<string, string>()).ConfigureAwait(false);
    }

    public static async Task<clsResult> Object(LANTADEX.enUrlCommand iud, string p, Dictionary<string, string> x)
    {

        NetworkAccess current = Connectivity.NetworkAccess;

        // Any state other than full internet access returns a failed result without sending
        // anything.
        if (current == NetworkAccess.Internet)
        {
        }
        else
        {
            clsResult R = new clsResult();
            R.Successed = false;
            R.Message = $"ვერ ხერხდება სერვერთან დაკავშირება.{Environment.NewLine}გადაამოწმეთ ინტერნეტ-კავშირი!";
            return R;
        }

        if (x == null) x = new Dictionary<string, string>();

        // Add changes the caller's dictionary and throws if it already holds an AppID key, so a
        // field dictionary cannot be passed in twice.
        x.Add("AppID", LANTADEX.Instance.AppID());

        // Command value 3 with p "x" ends the URL with "iud=3&p=x"; p is inserted as given.
        string url = string.Format(ServiceUrl(), TaxID, IMEI, (int)iud, p);
        HttpContent con = new FormUrlEncodedContent(x);
        HttpStatusCode status;
        string result;
        // The request is awaited, not waited on, so the calling thread stays free; a network
        // that fails or times out gives a failed result instead of an exception.
        try
        {
            using (HttpResponseMessage response = await Client.PostAsync(url, con).ConfigureAwait(false))
            {
                status = response.StatusCode;
                result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
        }
        catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
        {
            return new clsResult() { Message = "ვერ მოხერხდა სერვერთან დაკავშირება." + Environment.NewLine + ex.Message };
        }

        string errorMessage = string.Empty;


        // Every status except 200 fails, including other 2xx codes. A 404 gets its own first line,
        // and both cases add the support note and a line such as "Status: 404 NotFound".
        switch (status)
        {
            case HttpStatusCode.OK:
                break;
            case HttpStatusCode.NotFound:
                errorMessage = "ვერ მოხერხდა სერვერთან დაკავშირება.";
                break;
            default:
                errorMessage = "სერვერთან დაკავშრების დროს დაფიქსირდა გაურკვეველი ტიპის შეცდომა.";
                break;
        }

        if (!string.IsNullOrEmpty(errorMessage))
        {
            errorMessage = errorMessage + System.Environment.NewLine + "გთხოვთ მიმართოთ თქვენი კომპანიის ტექნიკური დახმარების ჯგუფს.";

            errorMessage += Environment.NewLine;
            errorMessage = errorMessage + Environment.NewLine + "Status: " + ((int)status).ToString() + " " + status.ToString();

            return new clsResult() { Message = errorMessage };
        }

        // A 200 body must be JSON in this shape, or DeserializeObject throws.
        return JsonConvert.DeserializeObject<clsResult>(result);
    }

    public override string ToString()
    {
        return $"Successed: {Successed}{Environment.NewLine}Message: {Message}{Environment.NewLine}Result: {Items}";
    }

   
    /// <summary>
    /// Parses Items again on every read, and throws when Items is null.
    /// </summary>
    public DataTable Table
    {
        get
        {
            return JsonConvert.DeserializeObject<DataTable>(Items.ToString());
        }

    }

    /// <summary>
    /// Reads only the first row. No rows, a missing column, a null Items or unreadable JSON all
    /// give an empty string.
    /// </summary>
    public string Value(string fieldName)
    {
        try
        {
            return Table.Rows[0][fieldName].ToString();
        }
        catch
        {
            return string.Empty;
        }
    }

}
