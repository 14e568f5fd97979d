/*
 * Sends one HTTP request and returns the whole response body decoded as UTF-8, using the caller's
 * cookie container so that cookies set by one call are sent on later calls.
 */
using System.IO;
using System.Net;
using System.Text;

namespace WeiLorrovan.WeixinExtensions.SpiderHelper
{
    public static class HtmlHelper
    {
        //postData为空时发GET请求，否则以表单POST
        public static string GetResponse(string url, CookieContainer cookieContainer, string postData = null)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // With a null container, no cookies are kept or sent.
            request.CookieContainer = cookieContainer;
            if (postData != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                // The form body has to be written and its stream closed before GetResponse, which
                // is what sends the request.
                using (StreamWriter writer = new StreamWriter(request.GetRequestStream()))
                {
                    writer.Write(postData);
                }
            }
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
