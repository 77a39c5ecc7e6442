/*
 * Posts a plain-text body to an HTTPS endpoint built from host, port and path, and returns the
 * response body. It returns null, after showing an alert on the given page, when the host does not
 * answer within 5000 ms or when the request throws.
 */
using Plugin.Connectivity;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace dorsario._1.ViewModel

{    public class ExtApiRequestor
    {
        public static async Task<string> hitExtApi(string ip, string port, string url, string postData, Page page)
        {
            string result = null;
            

            // port must parse as an int; a FormatException here is outside the try and reaches the
            // caller.
            if (await CrossConnectivity.Current.IsRemoteReachable(ip, Int32.Parse(port), 5000))
            {
                try
                {
                    // url is appended directly after the port, so it must carry its own leading
                    // '/'.
                    string hitUrl = "https://" + ip + ":" + port + url;
                    byte[] byteArray = Encoding.UTF8.GetBytes(postData);
                    using HttpClient client = new HttpClient();
                    client.BaseAddress = new Uri(hitUrl);
                    client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("text/plain"));
                    HttpContent content = new ByteArrayContent(byteArray);
                    content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/plain");

                    using (HttpResponseMessage response = await client.PostAsync(hitUrl, content))
                    using (HttpContent responseContent = response.Content)
                    {
                        // The body is read whatever the HTTP status code is.
                        result = await responseContent.ReadAsStringAsync();
                    }
                }
                catch (Exception)
                {
                    await page.DisplayAlert("Error:", "Error While Making Request to Server .Please Try again later", "OK");
                }
            }
            else
            {
                await page.DisplayAlert("Error:", "Server Is Busy .Please Try Again Later.", "OK");
            }
            return result;

        }
    }
}
