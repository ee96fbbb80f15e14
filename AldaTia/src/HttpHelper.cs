/*
 * Posts a command to a URL as URL-encoded JSON under a form content type and returns the response
 * body decoded as UTF-8. The whole body is the encoded JSON, with no field name.
 */
namespace AldaTia.Utilities.Helpers
{
    #region List of usings
    using System.Net;
    using System.Text;
    using System.Web;
    using System.Web.Script.Serialization;
    #endregion

    /// <summary>
    /// HTTP 通信ヘルパー
    /// </summary>
    public static class HttpHelper
    {
        /// <summary>
        /// コマンドを JSON (URL エンコード) で POST し、応答の本文を返す
        /// </summary>
        public static string GetResponse<T>(string host, T command)
        {
            using (var client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                // UploadString sends a POST, and WebClient throws WebException on a transport
                // failure or an HTTP error status.
                return client.UploadString(host, HttpUtility.UrlEncode(new JavaScriptSerializer().Serialize(command)));
            }
        }
    }
}
