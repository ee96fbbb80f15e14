/*
 * Moves files to and from a web server over HTTP. Each address is built from WebServer plus a
 * relative path, and every request carries the stored credentials and any extra headers. Downloads
 * report through shared state: Result and DownloadingProgress are updated as a download runs, and
 * a failed or cancelled download deletes the partial target file. AsyncDownload starts an
 * asynchronous download, OnDownloadCompleted finishes it, and Cancel stops it through asyncClient.
 * Upload and Exist are synchronous and return their outcome directly.
 */
namespace Conet
{
    #region List of usings
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Net;
    #endregion

    /// <summary>
    /// Web サーバーとのファイル転送 (HTTP のダウンロード・アップロード・存在確認)
    /// </summary>
    public class TransferAgent
    {
        #region Fields
        /// <summary>
        /// 転送の状態 (待ち合わせのループから読むので volatile)
        /// </summary>
        private volatile TransferStatus result = TransferStatus.None;

        /// <summary>
        /// 非同期ダウンロード中のクライアント
        /// </summary>
        private WebClient asyncClient;

        /// <summary>
        /// 認証情報
        /// </summary>
        private NetworkCredential credentials;
        #endregion

        #region Properties
        /// <summary>
        /// Web サーバーのアドレス (例: http://host/path)
        /// </summary>
        public string WebServer { get; set; }

        /// <summary>
        /// ダウンロードの進行率 [%]
        /// </summary>
        public int DownloadingProgress { get; private set; }

        /// <summary>
        /// 最後の転送の状態
        /// </summary>
        public TransferStatus Result
        {
            get { return this.result; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// 認証情報を設定する
        /// </summary>
        public void SetCredentials(string user, string password)
        {
            // Applied to every client and HEAD request created afterwards. Until it is set,
            // requests go without credentials.
            this.credentials = new NetworkCredential(user, password);
        }

        /// <summary>
        /// 非同期ダウンロードを開始する (戻った時点で Result は Transfer)
        /// </summary>
        public void AsyncDownload(string filePath, string fileTo)
        {
            this.AsyncDownload(filePath, fileTo, null);
        }

        /// <summary>
        /// ヘッダー付きで非同期ダウンロードを開始する (戻った時点で Result は Transfer)
        /// </summary>
        public void AsyncDownload(string filePath, string fileTo, Dictionary<string, string> headers)
        {
            var client = this.CreateClient(headers);
            this.DownloadingProgress = 0;
            // Set before the transfer starts, so a caller polling Result right after this returns
            // sees Transfer, not the previous outcome.
            this.result = TransferStatus.Transfer;
            client.DownloadProgressChanged += (sender, e) => this.DownloadingProgress = e.ProgressPercentage;
            // The handler captures this client, so the completion can check whether asyncClient
            // still refers to it and dispose the right instance.
            client.DownloadFileCompleted += (sender, e) => this.OnDownloadCompleted(client, fileTo, e);
            this.asyncClient = client;
            // Returns at once. Progress arrives through the handler above, and the final status
            // through OnDownloadCompleted.
            client.DownloadFileAsync(this.CreateUri(filePath), fileTo);
        }

        /// <summary>
        /// ダウンロードする (完了まで戻らない)
        /// </summary>
        public void SyncDownload(string filePath, string fileTo)
        {
            this.DownloadingProgress = 0;
            this.result = TransferStatus.Transfer;
            using (var client = this.CreateClient(null))
            {
                try
                {
                    client.DownloadFile(this.CreateUri(filePath), fileTo);
                    this.DownloadingProgress = 100;
                    this.result = TransferStatus.Success;
                }
                catch (WebException)
                {
                    // A WebException may leave a partly written file, so the file is removed
                    // before Failure is reported.
                    DeleteFile(fileTo);
                    this.result = TransferStatus.Failure;
                }
            }
        }

        /// <summary>
        /// ファイルをアップロードする
        /// </summary>
        /// <param name="destination">アップロード先 (サーバー上のパス)</param>
        /// <param name="filePath">アップロードするファイル</param>
        /// <param name="headers">ヘッダー</param>
        public TransferStatus Upload(string destination, string filePath, Dictionary<string, string> headers)
        {
            using (var client = this.CreateClient(headers))
            {
                try
                {
                    client.UploadFile(this.CreateUri(destination), filePath);
                    return TransferStatus.Success;
                }
                catch (WebException)
                {
                    // Unlike the downloads, the outcome is returned and Result is left untouched.
                    return TransferStatus.Failure;
                }
            }
        }

        /// <summary>
        /// サーバー上のファイルの存在を確認する
        /// </summary>
        /// <returns>HTTP ステータスコードの名前 (例: "OK", "NotFound")、応答が無いときは通信エラーの名前</returns>
        public string Exist(string filePath, Dictionary<string, string> headers)
        {
            var request = (HttpWebRequest)WebRequest.Create(this.CreateUri(filePath));
            // HEAD asks only for the status line and headers, so the file body is never
            // transferred.
            request.Method = "HEAD";
            request.Credentials = this.credentials;
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    request.Headers[header.Key] = header.Value;
                }
            }

            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    return response.StatusCode.ToString();
                }
            }
            catch (WebException e)
            {
                // GetResponse throws for error statuses such as 404, so the code is recovered from
                // the exception's response, giving "NotFound". With no response at all, as after a
                // failed name lookup, the WebExceptionStatus name such as "NameResolutionFailure"
                // is returned instead.
                var response = e.Response as HttpWebResponse;
                return response != null ? response.StatusCode.ToString() : e.Status.ToString();
            }
        }

        /// <summary>
        /// 非同期ダウンロードを中止する
        /// </summary>
        public void Cancel()
        {
            // Read once into a local because the completion handler may clear the field between
            // the null check and the call.
            var client = this.asyncClient;
            if (client != null)
            {
                // Cancelling raises the completion event with Cancelled set, which deletes the
                // partial file and reports Failure.
                client.CancelAsync();
            }
        }

        /// <summary>
        /// 認証情報とヘッダーを設定したクライアントを作る
        /// </summary>
        private WebClient CreateClient(Dictionary<string, string> headers)
        {
            var client = new WebClient();
            client.Credentials = this.credentials;
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    client.Headers[header.Key] = header.Value;
                }
            }

            return client;
        }

        /// <summary>
        /// サーバーアドレスとファイルパスから URI を作る
        /// </summary>
        private Uri CreateUri(string filePath)
        {
            return new Uri(this.WebServer.TrimEnd('/') + "/" + filePath.Replace('\\', '/').TrimStart('/'));
        }

        /// <summary>
        /// 非同期ダウンロードの完了 (失敗・中止なら途中のファイルを消す)
        /// </summary>
        private void OnDownloadCompleted(WebClient client, string fileTo, AsyncCompletedEventArgs e)
        {
            // Clears the field only when it still refers to this client, so a newer download
            // started meanwhile stays cancellable.
            if (this.asyncClient == client)
            {
                this.asyncClient = null;
            }

            client.Dispose();
            // Success needs both no error and no cancellation. Anything else is reported as
            // Failure.
            if (e.Error == null && !e.Cancelled)
            {
                this.DownloadingProgress = 100;
                this.result = TransferStatus.Success;
            }
            else
            {
                DeleteFile(fileTo);
                this.result = TransferStatus.Failure;
            }
        }

        /// <summary>
        /// 途中まで書かれたファイルを消す
        /// </summary>
        private static void DeleteFile(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        #endregion
    }
}
