/*
 * Wraps HTTP access to a single endpoint: reading unit info, uploading, downloading and deleting
 * files. Each method builds a new WebClient, adds a proxy when one is configured and sends the key
 * in an x-api-key header. The connection settings are public fields that are read on every call,
 * so changing them after construction affects the next request. Failures are logged and turned
 * into null or false instead of being thrown, so callers must check the return value.
 */
using AldaTia.Logs;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;

namespace ZentaVexIoTUnit
{
    /// <summary>
    /// WebAPI管理クラス
    /// </summary>
    public class WebAPIAccsess
    {
        public string access_url;
        public string proxy_url;
        public string user;
        public string password;
        public string key;

        /// <summary>
        /// One serializer instance is shared by every method of this object.
        /// </summary>
        private JavaScriptSerializer jss = new JavaScriptSerializer();


        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="access_url"></param>
        /// <param name="proxy_url"></param>
        /// <param name="user"></param>
        /// <param name="password"></param>
        /// <param name="key"></param>
        public WebAPIAccsess(string access_url, string proxy_url, string user, string password, string key)
        {
            this.access_url = access_url;
            this.proxy_url = proxy_url;
            this.user = user;
            this.password = password;
            this.key = key;
        }


        /// <summary>
        /// WebAPIへアクセスしてUnit_Infoを取得する
        /// </summary>
        /// <returns></returns>
        public WebAPI.UnitInfo getUnitInfo()
        {
            using (var wc = new WebClient())
            {
                try
                {
                    // A null proxy_url leaves the WebClient's default proxy in place; credentials
                    // are attached only when user is set.
                    if (proxy_url != null)
                    {
                        var p = new WebProxy(proxy_url);
                        if (user != null)
                        {
                            p.Credentials = new NetworkCredential(user, password);
                        }
                        wc.Proxy = p;
                    }

                    wc.Headers.Add("x-api-key", key);

                    // HTTP GET
                    var data = wc.DownloadData(access_url);
                    var responce = System.Text.Encoding.UTF8.GetString(data);
                    // JSON keys are matched to the UnitInfo property names.
                    return jss.Deserialize<WebAPI.UnitInfo>(responce);
                }
                catch (WebException we)
                {
                    ConetLog.Print(LogLevels.ERROR, LogTypes.DEBUG, "WeibAPIアクセスに失敗\n" + we.Message);
                    return null;
                }
                catch (Exception e)
                {
                    ConetLog.Print(LogLevels.ERROR, LogTypes.DEBUG, "WeibAPIアクセスに失敗\n" + e.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// クラウド上へストレージアップロードする。
        /// </summary>
        /// <param name="filePath">アップロードファイル名</param>
        /// <returns>WebAPI.CommandInfo</returns>
        public WebAPI.CommandInfo CloudFileUpload(string filePath)
        {
            using (var wc = new WebClient())
            {
                try
                {
                    if (proxy_url != null)
                    {
                        var p = new WebProxy(proxy_url);
                        if (user != null)
                        {
                            p.Credentials = new NetworkCredential(user, password);
                        }
                        wc.Proxy = p;
                    }
                    wc.Headers.Add("x-api-key", key);
                    wc.Headers.Add("Content-Type", "application/octet-stream");

                    // HTTP POST
                    byte[] data = wc.UploadData(access_url, "POST", System.IO.File.ReadAllBytes(filePath));
                    var responce = System.Text.Encoding.UTF8.GetString(data);
                    var cmd_info = jss.Deserialize<WebAPI.CommandInfo>(responce);

                    Console.Write("ファイルをアップロードしました "+"\n");
                    return cmd_info;
                }
                catch (WebException we)
                {
                    ConetLog.Print(LogLevels.ERROR, LogTypes.DEBUG, "WeibAPIアクセスに失敗\n" + we.Message);
                    return null;
                }
                catch (Exception e)
                {
                    ConetLog.Print(LogLevels.ERROR, LogTypes.DEBUG, "WeibAPIアクセスに失敗\n" + e.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// クラウド上からストレージファイルの一括取得を行う
        /// </summary>
        /// <returns></returns>
        public Boolean CloudFileDownload(string filePath, string downloadFileName)
        {
            // A download is a GET on access_url itself; downloadFileName only names the local
            // file.
            using (var wc = new WebClient())
            {
                try
                {

                    if (proxy_url != null)
                    {
                        var p = new WebProxy(proxy_url);
                        if (user != null)
                        {
                            p.Credentials = new NetworkCredential(user, password);
                        }
                        wc.Proxy = p;
                    }

                    wc.Headers.Add("x-api-key", key);

                    // HTTP GET
                    var data = wc.DownloadData(access_url);
                    var responce = System.Text.Encoding.UTF8.GetString(data);

                    var fileLines = new List<string>();
                    fileLines.Add(responce);

                    // The path is plain concatenation, so filePath must end with a separator; the
                    // body is written as the exact bytes received.
                    System.IO.File.WriteAllBytes(filePath + downloadFileName, data);
                    Console.Write("ファイルをダウンロードしました");
                }
                catch (WebException we)
                {
                    ConetLog.Print(LogLevels.ERROR, LogTypes.DEBUG, "WeibAPIアクセスに失敗\n" + we.Message);
                    return false;
                }
                catch (Exception e)
                {
                    ConetLog.Print(LogLevels.ERROR, LogTypes.DEBUG, "WeibAPIアクセスに失敗\n" + e.Message);
                    return false;
                }
            }
            // Reached only when no exception was thrown.
            return true;    
        }

        /// <summary>
        /// クラウド上からストレージファイルの削除を行う
        /// </summary>
        /// <returns></returns>
        public Boolean CloudFileDelete(string deletteFileName)
        {
            using (var wc = new WebClient())
            {
                try
                {

                    if (proxy_url != null)
                    {
                        var p = new WebProxy(proxy_url);
                        if (user != null)
                        {
                            p.Credentials = new NetworkCredential(user, password);
                        }
                        wc.Proxy = p;
                    }
                    wc.Headers.Add("x-api-key", key);

                    // HTTP DELETE
                    wc.UploadString(access_url + deletteFileName, "DELETE", "");
                    Console.Write("ファイルを削除しました");
                }
                catch (WebException we)
                {
                    ConetLog.Print(LogLevels.ERROR, LogTypes.DEBUG, "WeibAPIアクセスに失敗\n" + we.Message);
                    return false;
                }
                catch (Exception e)
                {
                    ConetLog.Print(LogLevels.ERROR, LogTypes.DEBUG, "WeibAPIアクセスに失敗\n" + e.Message);
                    return false;
                }
            }
            // true means only that the DELETE request did not throw.
            return true;
        }

    }
}
