/*
 * Loads a SQLite catalog of items, products, tags and device notifications into in-memory
 * dictionaries, and moves files between a local cache folder and a server through three
 * TransferAgent instances. Open connects to the database file under the cache folder and then
 * rebuilds every cache, and most lookups only read those dictionaries, so Open has to succeed
 * first. The item agent serves content downloads and the list agent serves list downloads. The
 * support agent handles temporary, user and log transfers and existence checks. ServerAddress and
 * SetMemberInfo push the same values to all three agents. CreateDeviceErrorItem and
 * CreateDeviceEventItem query the open connection directly rather than the cache.
 */
using AldaTia.Logs;
using AldaTia.Utilities.Helpers;
using Conet;
using Solriro.Models;
using Solriro.Types;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Data.SQLite;
using System.Security;

namespace DordeLin
{
    /// <summary>
    /// データベースクラス
    /// </summary>
    public class Database
    {
        /// <summary>
        /// 非同期取得用の割り当て
        /// </summary>
        TransferAgent transferAgent = new TransferAgent();

        /// <summary>
        /// 非同期取得用の割り当て
        /// </summary>
        TransferAgent transferAgentForList = new TransferAgent();

        /// <summary>
        /// 非同期取得用の割り当て
        /// </summary>
        TransferAgent transferAgentSupport = new TransferAgent();

        /// <summary>
        /// キャッシュのファイルパス
        /// </summary>
        string cachePath = string.Empty;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Database(string cachePath)
        {
            // The public constructor opens the database read-only by default; a subclass can clear
            // DbOpenReadOnly before calling Open to get a writable connection.
            DbOpenReadOnly = true;
            // Root folder for both the database file and every downloaded file; all local paths
            // below are combined from it, and Open inspects its root to choose the form of the
            // connection string.
            this.cachePath = cachePath;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        Database()
        {
        }

        /// <summary>
        /// サーバーアドレス
        /// </summary>
        public string ServerAddress
        {
            get
            {
                // Reads back only the item agent's address; the setter keeps all three agents on
                // the same value.
                return this.transferAgent.WebServer;
            }
            set
            {
                // Every agent gets the same server, so item, list and support transfers all go to
                // one host.
                this.transferAgent.WebServer = value;
                this.transferAgentForList.WebServer = value;
                this.transferAgentSupport.WebServer = value;
            }
        }

        /// <summary>
        /// ダウンロード進行率
        /// </summary>
        public int DownloadingProgress
        {
            // Progress of the item agent only; list downloads report through
            // DownloadingProgressForList, and support transfers have no progress property here.
            get { return this.transferAgent.DownloadingProgress; }
        }

        /// <summary>
        /// リスト取得の進行率
        /// </summary>
        public int DownloadingProgressForList
        {
            get { return this.transferAgentForList.DownloadingProgress; }
        }

        /// <summary>
        /// コンテンツのダウンロードの状態
        /// </summary>
        public TransferStatus TransferResult
        {
            // Status of the item agent's transfers; DownloadTemporary and DownloadUsers return the
            // support agent's status directly instead.
            get { return this.transferAgent.Result; }
        }

        /// <summary>
        /// リスト取得の状態
        /// </summary>
        public TransferStatus TransferResultForList
        {
            get { return this.transferAgentForList.Result; }
        }

        /// <summary>
        /// データベース
        /// </summary>
        protected SQLiteConnection Db { get; set; }

		/// <summary>
		/// Open()で使用する read only フラグ（初期はtrue)
		/// </summary>
		protected bool DbOpenReadOnly { get; set; }

        /// <summary>
        /// 全アイテムキャッシュ
        /// </summary>
        protected Dictionary<int, DbItem> DbItemCache { get; set; }

        /// <summary>
        /// タグキャッシュ
        /// </summary>
        protected Dictionary<int, TagItem> TagCache { get; set; }

        /// <summary>
        /// Product キャッシュ
        /// </summary>
        protected Dictionary<int, Product> ProductCache { get; set; }

        /// <summary>
        /// Notification キャッシュ
        /// </summary>
        protected Dictionary<int, Dictionary<int, Notification>> NotificationCache { get; set; }
        
        /// <summary>
        /// マニュアルDBのタグ情報のキー
        /// </summary>
        public static readonly int KeyTagManual = 1;

        /// <summary>
        /// DBのアイテム情報のキー（CPB）
        /// </summary>
        public static readonly int KeyItemCpb = 10;

        /// <summary>
        /// DBのアイテム情報のキー（デフォルト作業場所）
        /// </summary>
        public static readonly int KeyItemDefaultWorkplace = 20;

        /// <summary>
        /// DBのアイテム情報のキー（グループ化一覧）
        /// </summary>
        public static readonly int KeyItemGroup = 30;

        /// <summary>
        /// DBのアイテム情報のキー（簡易ブラウザ）
        /// </summary>
        public static readonly int KeyItemSimpleBrowser = 50;

        /// <summary>
        /// オープン
        /// </summary>
        /// <param name="dbName">DB Name</param>
        /// <returns>結果</returns>
        public bool Open(string dbName)
        {
            // Starts true so that the four cache reads below can each only clear it; any failed
            // read, or any exception, makes Open return false.
            bool result = true;

            try
            {
				// The Read Only setting in the connection string follows DbOpenReadOnly, which is
				// true unless it is changed before Open.
				string readonlyStr = string.Empty;

				// データベース接続
				if (this.DbOpenReadOnly)
				{
					readonlyStr = ";Read Only=True;";
				}
				else
				{
					readonlyStr = ";Read Only=False;";
				}

                // A cache path whose root matches a drive's Name, for example "C:\", is used as
                // is; a root that matches no drive, such as a UNC share, takes the other branch,
                // where the path is written after a "////" prefix.
                if (DriveInfo.GetDrives().Any(d => d.Name == Path.GetPathRoot(this.cachePath)))
                {
                    //ハードディスクドライブの処理
                    this.Db = new SQLiteConnection("Data Source=" + Path.Combine(this.cachePath, dbName) + readonlyStr);

                }
                else
                {
                    //NAS or NetWorkDriveの処理
                    this.Db = new SQLiteConnection("Data Source=" + "////" + Path.Combine(this.cachePath, dbName) + readonlyStr);

                }

				// The connection must be open before the cache reads, because each of them creates
				// its command from Db.
				this.Db.Open();

                //Cacheデータを作成
                result &= this.ReadDbItemAtRecentVer();
                // Together with the item read above: bool &= evaluates its right side even when
                // result is already false, so all four reads run and each logs its own failure; a
                // failed read leaves its cache at its previous value, which is null on a first
                // Open.
                result &= this.ReadProductInfoTable();
                result &= this.ReadTagsTable();
                // Notifications are loaded last; the two Create methods don't use this cache but
                // query the same table again on each call.
                result &= this.ReadNotificationInfoTable();
            }
            catch (Exception e)
            {
                // Exceptions from the drive check, the connection or Db.Open land here; the read
                // methods catch their own exceptions and affect result only through their return
                // values.
                result = false;
                DordeLinLog.PrintCritical("DBのオープンに失敗しました。\n" + e.Message);
            }
            return result;
        }

        /// <summary>
        /// クローズ
        /// </summary>
        public void Close()
        {
            // Requires a prior Open because Db is null until then; the caches are not cleared, so
            // lookups keep answering from the last loaded data after Close.
            Db.Close();
        }

        /// <summary>
        /// インフォメーションを取得
        /// </summary>
        /// <param name="id">プロダクトID</param>
        public Product GetProduct(int id)
        {
            // Requires a successful ReadProductInfoTable, because ProductCache stays null until
            // then; a missing id is logged as critical and yields null rather than an exception.
            if (this.ProductCache.ContainsKey(id))
            {
                return this.ProductCache[id];
            }

            //失敗
            DordeLinLog.PrintCritical("指定したID(" + id + ")の[Product]情報が存在しません。");
            return null;
        }

        /// <summary>
        /// Productを全て取得
        /// </summary>
        /// <returns>アイテムリスト</returns>
        public Dictionary<int, Product> GetProducts()
        {
            // Returns the cache dictionary itself, not a copy, so any change a caller makes to it
            // is seen by every later GetProduct call.
            return ProductCache;
        }


        /// <summary>
        /// Notificationを取得
        /// </summary>
        /// <returns>Notification辞書</returns>
        public Dictionary<int, Dictionary<int, Notification>> GetNotifications()
        {
            // The outer key is the product key and the inner key the notification code, as built
            // in ReadNotificationInfoTable; like GetProducts, this hands out the live dictionary.
            return this.NotificationCache;
        }

        /// <summary>
        /// タグを取得
        /// </summary>
        /// <param name="key">タグキー</param>
        /// <returns>アイテム情報</returns>
        public TagItem GetTag(int key)
        {
            // A missing key is logged and returns null, the same pattern as GetProduct and
            // GetDbItem.
            if (this.TagCache.ContainsKey(key))
            {
                return this.TagCache[key];
            }

            //失敗
            DordeLinLog.PrintCritical("指定したKey(" + key + ")の[Tag]情報が存在しません。");
            return null;
        }

        /// <summary>
        /// タグを全て取得
        /// </summary>
        /// <returns>アイテムリスト</returns>
        public List<TagItem> GetTags()
        {
            // Builds a new list on each call, so callers can change the list without touching
            // TagCache; the TagItem objects themselves are shared.
            return this.TagCache.Values.ToList();
        }

        /// <summary>
        /// カテゴリー名を全て取得
        /// </summary>
        /// <returns>アイテムリスト</returns>
        public List<string> GetCategories()
        {
            // Distinct category names of the newest-version items only, since DbItemCache holds
            // one item per key; for example, three items in categories A, B and A give A and B.
            return
                (from item in DbItemCache
                 select item.Value.CategoryName).Distinct().ToList();
        }


        /// <summary>
        /// 全アイテム情報を取得
        /// </summary>
        /// <param name="key">アイテムキー</param>
        /// <returns>アイテム情報</returns>
        public DbItem GetDbItem(int key)
        {
            // Keys are item keys, each mapped to the row with that key's highest Ver.
            if (this.DbItemCache.ContainsKey(key))
            {
                return this.DbItemCache[key];
            }

            //失敗
            DordeLinLog.PrintCritical("指定したKey(" + key + ")の[DbItem]情報が存在しません。");
            return null;
        }

        /// <summary>
        /// 全アイテムを全て取得
        /// </summary>
        /// <returns>アイテムリスト</returns>
        public List<DbItem> GetDbItems()
        {
            // A fresh list over the cache values, with one entry per item key.
            return this.DbItemCache.Values.ToList();
        }

        /// <summary>
        /// デバイスから通知されたエラーを作成
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public DeviceErrorItem CreateDeviceErrorItem(DeviceError e)
        {
            try
            {
                // Reads the notifications table directly rather than NotificationCache, so the
                // text language follows the culture of the calling thread at call time.
                var select = Db.CreateCommand();

                select.CommandText = "SELECT * FROM notifications WHERE Key = " +
                                        "@Key " +
                                        "AND Code = " +
                                        "@Code";

                // Key is matched against the error's product id and Code against its code, both as
                // bound parameters.
                select.Parameters.Add(new SQLiteParameter("@Key", e.ProductId));
                select.Parameters.Add(new SQLiteParameter("@Code", e.Code));

                // DBレコードから取得
                using (var reader = select.ExecuteReader())
                {
                    // A culture name such as "ja-JP" selects the localized columns, here
                    // Title_ja-JP and Content_ja-JP.
                    string culture = System.Globalization.CultureInfo.CurrentCulture.Name;
                    while (reader.Read())
                    {
                        string displayCode = reader.GetString(reader.GetOrdinal("DisplayCode"));
                        string title = String.Empty;
                        string content = String.Empty;

                        // With LCID 1033 the base Title and Content columns are read directly,
                        // with no localized lookup.
                        if (CultureInfo.CurrentCulture.LCID == 1033)
                        {
                            title = reader.GetString(reader.GetOrdinal("Title"));
                            content = reader.GetString(reader.GetOrdinal("Content"));
                        }
                        else
                        {
                            try
                            {
                                // GetOrdinal throws when no column carries this culture's suffix,
                                // and either getter can throw on a value it can't return as a
                                // string; in both cases the catch below falls back to the base
                                // columns.
                                title = reader.GetString(reader.GetOrdinal("Title_" + culture));
                                content = reader.GetString(reader.GetOrdinal("Content_" + culture));

                            }
                            catch
                            {
                                title = reader.GetString(reader.GetOrdinal("Title"));
                                content = reader.GetString(reader.GetOrdinal("Content"));
                            }



                        }

                        // Empty content gives a null line list rather than an empty one; otherwise
                        // the text is split at each '\n', so "A\nB" gives "A" and "B", and a '\r'
                        // before a '\n' stays at the end of its line.
                        List<string> contentLines = null;
                        if (!String.IsNullOrEmpty(content))
                        {
                            contentLines = new List<string>(content.Split('\n'));
                        }
                        // Only the first matching row is used; returning inside the loop ends the
                        // read and disposes the reader.
                        return new DeviceErrorItem(e, displayCode, title, contentLines);
                    }

                }
                // Reached when no row matches the product and code; the item carries the
                // placeholder code "ERROR" and a null line list instead of failing.
                return new DeviceErrorItem(e, "ERROR", "Undefined Error", null);

            }
            catch (Exception ex)
            {
                ConetLog.Print(LogLevels.Error, LogTypes.Normal, "DeviceNotifyの取得に失敗しました。\n" + ex.Message);
                // Any exception, including a Db that was never opened, yields null, so callers
                // have to handle null as well as the placeholder item.
                return null;

            }




        }



        /// <summary>
        /// デバイスから通知されたイベントを作成
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public DeviceEventItem CreateDeviceEventItem(DeviceEvent e)
        {
            try
            {
                // Same lookup as CreateDeviceErrorItem, keyed by the event's product id and code.
                var select = Db.CreateCommand();

                select.CommandText = "SELECT * FROM notifications WHERE Key = " +
                                        "@Key " +
                                        "AND Code = " +
                                        "@Code";

                select.Parameters.Add(new SQLiteParameter("@Key", e.ProductId));
                select.Parameters.Add(new SQLiteParameter("@Code", e.Code));


                // DBレコードから取得
                using (var reader = select.ExecuteReader())
                {
                    // title and content are declared outside the loop here, but because the loop
                    // returns on its first row, they never carry over between rows.
                    string culture = System.Globalization.CultureInfo.CurrentCulture.Name;
                    string title = String.Empty;
                    string content = String.Empty;

                    while (reader.Read())
                    {
                        var displayCode = reader.GetString(reader.GetOrdinal("DisplayCode"));

                        if (CultureInfo.CurrentCulture.LCID == 1033)
                        {
                            title = reader.GetString(reader.GetOrdinal("Title"));
                            content = reader.GetString(reader.GetOrdinal("Content"));
                        }
                        else
                        {
                            try
                            {
                                // A missing or unreadable localized column falls back to Title and
                                // Content through the catch below.
                                title = reader.GetString(reader.GetOrdinal("Title_" + culture));
                                content = reader.GetString(reader.GetOrdinal("Content_" + culture));
                            }
                            catch
                            {
                                title = reader.GetString(reader.GetOrdinal("Title"));
                                content = reader.GetString(reader.GetOrdinal("Content"));
                            }
                        }

                        List<string> contentLines = null;
                        if (!String.IsNullOrEmpty(content))
                        {
                            contentLines = new List<string>(content.Split('\n'));
                        }
                        // The first matching row wins, as in CreateDeviceErrorItem.
                        return new DeviceEventItem(e, displayCode, title, contentLines);
                    }
                }

                // An unknown event triggers an assertion through ConetLog before the placeholder
                // "EVENT" item is returned.
                ConetLog.Assert(false, LogTypes.Normal, "未定義イベントです。");
                return new DeviceEventItem(e, "EVENT", "Undefined Event", null);


            }
            catch (Exception ex)
            {
                ConetLog.Print(LogLevels.Error, LogTypes.Normal, "DeviceNotifyの取得に失敗しました。\n" + ex.Message);
                // Returns null on any exception, the same contract as CreateDeviceErrorItem.
                return null;

            }




        }

        /// <summary>
        /// メンバー情報を登録
        /// </summary>
        /// <param name="memberId">メンバーID</param>
        /// <param name="memberPass">メンバーPass</param>
        public void SetMemberInfo(string memberId, string memberPass)
        {
            // All three agents get the same credentials, so item, list and support transfers are
            // made as the same member.
            this.transferAgent.SetCredentials(memberId, memberPass);
            this.transferAgentForList.SetCredentials(memberId, memberPass);
            this.transferAgentSupport.SetCredentials(memberId, memberPass);
        }

		/// <summary>
		/// ダウンロード([ItemName])
		/// </summary>
		/// <param name="filePath">URL</param>
		public void AsynchronousDownload(string filePath)
		{
			// filePath is both the name passed to the agent and the path below cachePath, so the
			// local cache mirrors the layout of the requested paths.
			string fileTo = System.IO.Path.Combine(this.cachePath, filePath);

			// An existing file counts as already cached and no transfer starts, so TransferResult
			// still shows the earlier item transfer.
			if (!File.Exists(fileTo))
			{
				// ディレクトリがなければ作成
				if (!Directory.Exists(Path.GetDirectoryName(fileTo)))
				{
					// The folder must exist before the agent writes the target file;
					// CreateDirectory also builds any missing parent folders.
					Directory.CreateDirectory(Path.GetDirectoryName(fileTo));
				}

				//非同期ダウンロードを開始
				this.transferAgent.AsyncDownload(filePath, fileTo);
			}
		}

		/// <summary>
		/// ダウンロードされているか[ItemName]
		/// </summary>
		/// <param name="dbItem">アイテム情報</param>
		public bool IsDownloaded(DbItem dbItem)
		{
			// The only test is whether the local file exists; size and version are not compared.
			return File.Exists(System.IO.Path.Combine(this.cachePath, dbItem.FilePath));
		}


        /// <summary>
        /// ダウンロード[ItemName]
        /// </summary>
        /// <param name="dbItem">アイテム情報</param>
        public void Download(DbItem dbItem)
        {
            // Same cache layout as AsynchronousDownload, built from the item's FilePath.
            string fileTo = System.IO.Path.Combine(this.cachePath, dbItem.FilePath);

            if (!File.Exists(fileTo))
            {
                // ディレクトリがなければ作成
                if (!Directory.Exists(Path.GetDirectoryName(fileTo)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(fileTo));
                }

                // Uses the item agent, the same one as AsynchronousDownload, so both report
                // through TransferResult and DownloadingProgress.
                transferAgent.SyncDownload(dbItem.FilePath, fileTo);            
            }
        }



        /// <summary>
        /// ダウンロード[ItemName]
        /// </summary>
        /// <param name="filePath">URL</param>
        public void AsynchronousDownloadForList(string filePath)
        {
            // Same cache rules as AsynchronousDownload, but on the list agent, which has its own
            // progress and status properties and its own cancel method.
            string fileTo = System.IO.Path.Combine(this.cachePath, filePath);

            if (!File.Exists(fileTo))
            {
                // ディレクトリがなければ作成
                if (!Directory.Exists(Path.GetDirectoryName(fileTo)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(fileTo));
                }

                //非同期ダウンロードを開始
                this.transferAgentForList.AsyncDownload(filePath, fileTo);
            }
        }

		/// <summary>
		/// ダウンロード[ItemName]
		/// </summary>
		/// <param name="filePath">URL</param>
		/// <param name="guid">接続先GUID</param>
		/// <param name="fileTo">出力ファイル名</param>
		public TransferStatus DownloadTemporary(string filePath, string guid, out string fileTo)
		{
			// 保存先のファイルパスを作成
			fileTo = System.IO.Path.Combine(this.cachePath, "Temporary", filePath);

			// Passed to the agent as header parameters: Types selects Temporary and Guid carries
			// the connection GUID given by the caller.
			var headerParams = new Dictionary<string, string>();
			headerParams.Add("Types", "Temporary");
			headerParams.Add("Guid", guid);

			// すでに使用しているかもしれないので、削除しておく
			if (File.Exists(fileTo))
			{
				// A copy left by an earlier call is removed first, so the file present after the
				// transfer comes from this download.
				FileHelper.Delete(fileTo);
			}

			// ディレクトリがなければ作成
			if (!Directory.Exists(Path.GetDirectoryName(fileTo)))
			{
				Directory.CreateDirectory(Path.GetDirectoryName(fileTo));
			}

			//非同期ダウンロードを開始
			transferAgentSupport.AsyncDownload(filePath, fileTo, headerParams);

			// ダウンロード完了を待つ
			while (transferAgentSupport.Result == TransferStatus.Transfer) ;

			// The empty while loop above spins on the calling thread until the support agent's
			// Result leaves Transfer, so this method blocks and returns the final status, such as
			// Success.
			return transferAgentSupport.Result; 
		}

		/// <summary>
		/// ダウンロード[ItemName]
		/// </summary>
		/// <param name="filePath">URL</param>
		/// <param name="fileTo">出力ファイル名</param>
		public TransferStatus DownloadUsers(string filePath, out string fileTo)
        {
			// The local copy goes under cachePath/Users, with Types set to Users and no Guid
			// header.
			fileTo = System.IO.Path.Combine(this.cachePath, "Users", filePath);

			var headerParams = new Dictionary<string, string>();
			headerParams.Add("Types", "Users");

			// すでに使用しているかもしれないので、削除しておく
			if (File.Exists(fileTo))
			{
				// Removed first for the same reason as in DownloadTemporary.
				FileHelper.Delete(fileTo);
			}

			// ディレクトリがなければ作成
			if (!Directory.Exists(Path.GetDirectoryName(fileTo)))
			{
				Directory.CreateDirectory(Path.GetDirectoryName(fileTo));
			}
			transferAgentSupport.AsyncDownload(filePath, fileTo, headerParams);
            
            //ダウンロード完了を待つ
			while (transferAgentSupport.Result == TransferStatus.Transfer) ;

            // Blocks by polling, like DownloadTemporary, and then returns the support agent's
            // final status.
            return transferAgentSupport.Result;
		}


		/// <summary>
		/// アップロード[ItemName]
		/// </summary>
		/// <param name="filePath">URL</param>
		public bool UploadTemporary(string fileDestination, string filePath, string guid)
		{
			// 最終管理をサポート
			var headerParams = new Dictionary<string, string>();
			// Uses the same header pair as DownloadTemporary.
			headerParams.Add("Types", "Temporary");
			headerParams.Add("Guid", guid);

			// Only TransferStatus.Success counts as true; every other status returned by Upload
			// gives false.
			return (transferAgentSupport.Upload(fileDestination, filePath, headerParams) == TransferStatus.Success);
		}

		/// <summary>
		/// アップロード[ItemName]
		/// </summary>
		/// <param name="filePath">URL</param>
		public bool UploadUsersSupport(string fileDestination, string filePath, string memberID)
		{
			// 最終管理をサポート
			var headerParams = new Dictionary<string, string>();
			// UsersSupport uploads carry the member ID in a User header instead of a Guid.
			headerParams.Add("Types", "UsersSupport");
			headerParams.Add("User", memberID);

			// True only when Upload returns Success.
			return (transferAgentSupport.Upload(fileDestination, filePath, headerParams) == TransferStatus.Success);
		}

		/// <summary>
		/// ログのアップロード
		/// </summary>
		/// <param name="filePath">URL</param>
		public bool UploadLog(string fileDestination, string filePath)
		{
			// 最終管理をサポート
			var headerParams = new Dictionary<string, string>();
			// Log uploads send only the Types header.
			headerParams.Add("Types", "Log");

			return (transferAgentSupport.Upload(fileDestination, filePath, headerParams) == TransferStatus.Success);
		}

		/// <summary>
		/// ダウンロード中止(Item)
		/// </summary>
		public void CancelDownload() 
        {
            // Cancels whatever the item agent is running, which covers both AsynchronousDownload
            // and Download.
            transferAgent.Cancel();
        }

		/// <summary>
		/// ダウンロード中止(List)
		/// </summary>
		public void CancelDownloadForList() 
        {
            // Affects only the list agent; item and support transfers are left running.
            transferAgentForList.Cancel();
        }

		/// <summary>
		/// ダウンロード中止(Support)
		/// </summary>
		public void CancelDownloadSupport()
		{
			// The support agent is shared by the temporary and user downloads, the uploads and the
			// existence checks, so this applies to whichever of them is running.
			transferAgentSupport.Cancel();
		}

		/// <summary>
		/// 添付ファイルの存在確認
		/// </summary>
		/// <param name="filePath">URL</param>
		public bool ExistTemporary(string filePath, string guid)
		{
			var headerParams = new Dictionary<string, string>();
			headerParams.Add("Types", "Temporary");
			headerParams.Add("Guid", guid);

			// The result is compared with the status names as strings: "OK" gives true, while
			// "NotFound" and any other value give false, so an error returns the same answer as a
			// missing file.
			var result = transferAgentSupport.Exist(filePath, headerParams);

			if(result.Equals(HttpStatusCode.OK.ToString()))
			{
				return true;
			}
			else if (result.Equals(HttpStatusCode.NotFound.ToString()))
			{
				return false;
			}
			else
			{
				// エラー対応
				return false;
			}
		}

		/// <summary>
		/// 添付ファイルの存在確認
		/// </summary>
		/// <param name="filePath">URL</param>
		public bool ExistUsersSupport(string filePath, string memberID)
		{
			var headerParams = new Dictionary<string, string>();
			headerParams.Add("Types", "UsersSupport");
			headerParams.Add("User", memberID);

			// Same mapping as ExistTemporary, with the User header in place of Guid.
			var result = transferAgentSupport.Exist(filePath, headerParams);

			if (result.Equals(HttpStatusCode.OK.ToString()))
			{
				return true;
			}
			else if (result.Equals(HttpStatusCode.NotFound.ToString()))
			{
				return false;
			}
			else
			{
				// エラー対応
				return false;
			}
		}

		/// <summary>
		/// エラー内容を取得
		/// </summary>
		/// <param name="productId"></param>
		/// <param name="error"></param>
		/// <returns></returns>
		public string GetErrorContent(int productId, int error)
        {
            string content = string.Empty;
            // Maps the status code to display text: the no-error value gives "正常", the unsupported
            // value gives "未対応", and any other code is shown with its number, so 5 gives "エラー
            // (5)".
            if (error == Solriro.Models.DeviceStatus.NoError)
            {
                content = "正常";
            }
            else if (error == Solriro.Models.DeviceStatus.UnsupportedError)
            {
                content = "未対応";
            }
            else
            {
                content = "エラー (" + error + ")";
            }
            return content;
        }

        /// <summary>
        /// プッシュ情報を取得
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="pushInfo"></param>
        /// <returns></returns>
        public string GetPushInfoContent(int productId, int pushInfo)
        {
            string content = string.Empty;
            // Same pattern for push info, so a code of 3 that is neither special value gives
            // "通知あり(3)".
            if (pushInfo == Solriro.Models.DeviceStatus.NoPushInfo)
            {
                content = "通知無し";
            }
            else if (pushInfo == Solriro.Models.DeviceStatus.UnsupportedPushInfo)
            {
                content = "未対応";
            }
            else
            {
                content = "通知あり(" + pushInfo + ")";
            }
            return content;
        }





        /*
         内部メソッド　以下
         */



        /// <summary>
        /// レコードから比較情報を取得
        /// </summary>
        /// <param name="reader">SQLiteレコード</param>
        /// <returns>比較情報</returns>
        protected DbItem ConvertRecordToDbItem(SQLiteDataReader reader)
        {
            // Every column here is read with a typed getter, so a value that can't be read as that
            // type throws, and the caller's catch then fails the whole item cache. List columns
            // are text parsed by ToIntegerList or ToStringList, and numeric codes go through the
            // To converters below, which replace undefined values with defaults.
            return new DbItem(
                reader.GetInt32(reader.GetOrdinal("Key")),
                reader.GetInt32(reader.GetOrdinal("Ver")),
                reader.GetString(reader.GetOrdinal("DocCode")),
                ToItemType(reader.GetInt32(reader.GetOrdinal("ItemType"))),
                ToItemLanguage(reader.GetString(reader.GetOrdinal("Language"))),
                reader.GetString(reader.GetOrdinal("ProductID")).ToIntegerList(),
                reader.GetString(reader.GetOrdinal("CategoryName")),
                reader.GetString(reader.GetOrdinal("SubName")),
                reader.GetString(reader.GetOrdinal("Name")),
                reader.GetString(reader.GetOrdinal("Description")),
                reader.GetString(reader.GetOrdinal("FilePath")),
                reader.GetString(reader.GetOrdinal("Thumbnail")),
                reader.GetInt64(reader.GetOrdinal("FileSize")),
                reader.GetInt32(reader.GetOrdinal("BgColor")),
                reader.GetString(reader.GetOrdinal("ItemTags")).ToIntegerList(),
                ToDateTime(reader.GetInt64(reader.GetOrdinal("Modified"))),
                ToItemRate(reader.GetInt32(reader.GetOrdinal("Rating"))),
                ToItemPermission(reader.GetInt32(reader.GetOrdinal("Authority"))),
                reader.GetInt32(reader.GetOrdinal("AccessRight")),
                reader.GetString(reader.GetOrdinal("ExtInfo")),
                reader.GetInt32(reader.GetOrdinal("Enabled")),
                reader.GetInt32(reader.GetOrdinal("UsedCache")),
                reader.GetString(reader.GetOrdinal("StKeywords")).ToStringList(),
                reader.GetInt32(reader.GetOrdinal("NewDocNotify")));
        }

        /// <summary>
        /// レコードからインフォメーションを取得
        /// </summary>
        /// <param name="reader">SQLiteレコード</param>
        /// <returns>アイテム情報</returns>
        protected Product ConvertRecordToProduct(SQLiteDataReader reader)
        {
            // Flag columns become true only when their integer equals 1, so CanChangeIp 1 gives
            // true and 0 or 2 give false; Protocol is cast directly to CommunicationProtocols
            // without an IsDefined check, unlike the item converters.
            return new Product(
                reader.GetInt32(reader.GetOrdinal("Key")),
                reader.GetString(reader.GetOrdinal("Name")),
                reader.GetString(reader.GetOrdinal("ItemIds")),
                reader.GetString(reader.GetOrdinal("Thumbnail")),
                reader.GetInt32(reader.GetOrdinal("ToolId")),
                reader.GetInt32(reader.GetOrdinal("MonitorId")),
                reader.GetInt32(reader.GetOrdinal("NameMaxLength")),
                reader.GetString(reader.GetOrdinal("WdPassword")),
                (ConetEnums.CommunicationProtocols)reader.GetInt32(reader.GetOrdinal("Protocol")),
                (reader.GetInt32(reader.GetOrdinal("CanChangeIp")).Equals(1)),
                (reader.GetInt32(reader.GetOrdinal("CanChangeName")).Equals(1)),
                (reader.GetInt32(reader.GetOrdinal("CanChangeWdUser")).Equals(1)),
                reader.GetString(reader.GetOrdinal("SerialFormat")),
                reader.GetString(reader.GetOrdinal("VenderId")),
                reader.GetString(reader.GetOrdinal("DeviceId")),
                reader.GetInt32(reader.GetOrdinal("CommandVersion")),
                reader.GetInt32(reader.GetOrdinal("VersionFormat")),
                (reader.GetInt32(reader.GetOrdinal("IsDhcpSupported")).Equals(1)),
                reader.GetInt32(reader.GetOrdinal("ToolPort")),
                reader.GetInt32(reader.GetOrdinal("CommPort")));
        }

        /// <summary>
        /// レコードからインフォメーションを取得
        /// </summary>
        /// <param name="reader">SQLiteレコード</param>
        /// <returns>アイテム情報</returns>
        protected TagItem ConvertRecordToTagItem(SQLiteDataReader reader)
        {
            // Name and ItemIds go through GetValue and ToString, so a NULL column becomes an empty
            // string here.
            return new TagItem(
                reader.GetInt32(reader.GetOrdinal("Key")),
                reader.GetValue(reader.GetOrdinal("Name")).ToString(),
                reader.GetValue(reader.GetOrdinal("ItemIds")).ToString());
        }

        /// <summary>
        /// Productキャッシュを構築
        /// </summary>
        /// <returns></returns>
        protected bool ReadProductInfoTable()
        {
            // Starts false and turns true only after the whole table is read; the new dictionary
            // replaces ProductCache only then, so a failure keeps the previous cache.
            bool bResult = false;
            try
            {
                Dictionary<int, Product> dic = new Dictionary<int, Product>();

                var select = Db.CreateCommand();

                select.CommandText = "SELECT * FROM products";

                // DBレコードから取得
                using (var reader = select.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Product item = ConvertRecordToProduct(reader);
                        // Add throws on a duplicate Key, which aborts the read, logs the error and
                        // leaves ProductCache unchanged.
                        dic.Add(item.Key, item);
                    }

                    ProductCache = dic;
                    bResult = true;
                }
            }
            catch (Exception e)
            {
                DordeLinLog.PrintCritical("Productsの取得に失敗しました。\n" + e.Message);
            }
            return bResult;
        }

        /// <summary>
        /// NotificationCacheを構築
        /// </summary>
        /// <returns></returns>
        protected bool ReadNotificationInfoTable()
        {
            bool bResult = false;
            try
            {


                //製品毎にDeviceNotifyがたくさんある
                // Dic<productKey, Dic<DeviceNotifyCode, DeviceNotify>>
                Dictionary<int, Dictionary<int, Notification>> productDeviceNotifyDic = new Dictionary<int, Dictionary<int, Notification>>();

                var select = Db.CreateCommand();

                select.CommandText = "SELECT * FROM notifications";

                // DBレコードから取得
                using (var reader = select.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        //准備
                        string title = string.Empty;
                        string content = string.Empty;

                        //タイトルとコンテンツにセット
                        System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.DefaultThreadCurrentCulture;
                        // DefaultThreadCurrentCulture is null unless it has been set, and only
                        // then is the calling thread's culture used; this runs once during Open,
                        // so the chosen language is fixed into the cache, unlike the Create
                        // methods, which check the culture on each call.
                        if (culture == null)
                        {
                            culture = CultureInfo.CurrentCulture;
                        }
                        if (culture.LCID == 1033)
                        {
                            title = reader.GetString(reader.GetOrdinal("Title"));
                            content = reader.GetString(reader.GetOrdinal("Content"));
                        }
                        else
                        {

                            try
                            {
                                // A culture such as "fr-FR" reads Title_fr-FR and Content_fr-FR; a
                                // missing or unreadable column falls back to the base columns in
                                // the catch.
                                title = reader.GetString(reader.GetOrdinal("Title_" + culture.Name));
                                content = reader.GetString(reader.GetOrdinal("Content_" + culture.Name));

                            }
                            catch
                            {
                                //カルチャー毎はない言語、または間違った言語の場合、デフォルトの英語を登録
                                title = reader.GetString(reader.GetOrdinal("Title"));
                                content = reader.GetString(reader.GetOrdinal("Content"));

                            }

                        }

                        Notification item = new Notification(
                            reader.GetInt32(reader.GetOrdinal("Key")),
                            reader.GetInt32(reader.GetOrdinal("Code")),
                            reader.GetString(reader.GetOrdinal("DisplayCode")),
                            ToNotifyType(reader.GetInt32(reader.GetOrdinal("Type"))),
                            title,
                            content);



                        //もしデバイスの通知登録がなかったら、新規で作成
                        if (!productDeviceNotifyDic.ContainsKey(item.ProductId))
                        {
                            // The first notification for a product creates that product's inner
                            // dictionary, keyed by code.
                            Dictionary<int, Notification> deviceNotifyDic = new Dictionary<int, Notification>();
                            deviceNotifyDic.Add(item.Code, item);

                            productDeviceNotifyDic.Add(item.ProductId, deviceNotifyDic);

                        }
                        else
                        {
                            //もしデバイス、通知コードがすでにあったら、重複する（初期化前に使用）
                            productDeviceNotifyDic[item.ProductId].Add(item.Code, item);
                        }

                    }

                    // Reached only if every product and code pair is unique; a repeated pair makes
                    // Dictionary.Add throw, so the method returns false and NotificationCache
                    // keeps its previous value.
                    NotificationCache = productDeviceNotifyDic;
                    bResult = true;
                }
            }
            catch (Exception e)
            {
                DordeLinLog.PrintCritical("Notificationsの取得に失敗しました。\n" + e.Message);
            }
            return bResult;
        }

        /// <summary>
        /// タグキャッシュを構築
        /// </summary>
        /// <returns></returns>
        protected bool ReadTagsTable()
        {
            bool bResult = false;
            try
            {
                Dictionary<int, TagItem> keyValues = new Dictionary<int, TagItem>();

                var select = Db.CreateCommand();

                select.CommandText = "SELECT * FROM tags ORDER BY Key";


                // DBレコードから取得
                using (var reader = select.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Tags are keyed by their Key column; a duplicate key throws, and TagCache
                        // then stays unchanged.
                        keyValues.Add(
                            reader.GetInt32(reader.GetOrdinal("Key")),
                            ConvertRecordToTagItem(reader)
                        );
                    }
                }
                TagCache = keyValues;
                bResult = true;
            }
            catch (Exception e)
            {
                DordeLinLog.PrintCritical("Tagsの取得に失敗しました。\n" + e.Message);
            }
            return bResult;

        }

        /// <summary>
        /// キーと最新バージョンを元に比較情報一覧を構築
        /// </summary>
        /// <returns></returns>
        protected bool ReadDbItemAtRecentVer()
        {
            bool bResult = false;
            try
            {
                Dictionary<int, DbItem> keyValues = new Dictionary<int, DbItem>();

                var select = Db.CreateCommand();

                // For each Key, subquery B picks MAX(Ver), and the join keeps only the A row with
                // that version, so key 7 with versions 1, 2 and 3 yields only its version 3 row. A
                // and B both supply Key and Ver, but the join makes them equal, so either column
                // can be read.
                select.CommandText = "SELECT * FROM " +
                                        "items A, " +
                                        "(SELECT MAX(Ver) AS Ver, Key AS Key FROM items GROUP BY Key) B " +
                                        "WHERE " +
                                        "A.Key = B.Key " +
                                        "AND " +
                                        "A.Ver = B.Ver " +
                                        "ORDER BY B.Key ASC ";

                // DBレコードから取得
                using (var reader = select.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // If two rows share a key and its highest version, Add throws and the
                        // whole item cache load fails.
                        keyValues.Add(
                            reader.GetInt32(reader.GetOrdinal("Key")),
                            ConvertRecordToDbItem(reader)
                        );
                    }
                }
                DbItemCache = keyValues;
                bResult = true;
            }
            catch (Exception e)
            {
                DordeLinLog.PrintCritical("Itemsの取得に失敗しました。\n" + e.Message);
            }
            return bResult;
        }










        /// <summary>
        /// DBからのアイテムタイプを変換します。
        /// </summary>
        /// <param name="target">変換対象のバイト値</param>
        /// <returns>変換後のアイテムタイプ</returns>
        private DbItem.ItemType ToItemType(int target)
        {
            // A value that is not defined in ItemType becomes Reserved.
            return Enum.IsDefined(typeof(DbItem.ItemType), target) ? (DbItem.ItemType)target : DbItem.ItemType.Reserved;
        }

        /// <summary>
        /// DBからのアイテムアサインを変換します。
        /// </summary>
        /// <param name="target">変換対象のバイト値</param>
        /// <returns>変換後のアイテムアサイン</returns>
        private DbItem.ItemAuthority ToItemPermission(int target)
        {
            // An undefined authority value falls back to User.
            return Enum.IsDefined(typeof(DbItem.ItemAuthority), target) ? (DbItem.ItemAuthority)target : DbItem.ItemAuthority.User;
        }

        /// <summary>
        /// DBからのアイテムレートを変換します。
        /// </summary>
        /// <param name="target">変換対象のバイト値</param>
        /// <returns>変換後のアイテムレート</returns>
        private DbItem.ItemRate ToItemRate(int target)
        {
            // An undefined rating value falls back to 未評価.
            return Enum.IsDefined(typeof(DbItem.ItemRate), target) ? (DbItem.ItemRate)target : DbItem.ItemRate.未評価;
        }

        /// <summary>
        /// DBからの日付時刻を変換します。
        /// </summary>
        /// <param name="target">変換対象のバイト値</param>
        /// <returns>変換後の日付時刻</returns>
        private DateTime ToDateTime(long target)
        {
            // Zero maps to the current local time instead of being parsed.
            if (target == 0)
            {
                return DateTime.Now;
            }

            try
            {
                // The decimal digits must match yyyyMMddHHmmss exactly; any other value, such as a
                // 12-digit number without seconds or a negative number, fails and falls back to
                // the current time.
                return DateTime.ParseExact(target.ToString(), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return DateTime.Now;
            }
        }

        /// <summary>
        /// DBからの言語限定を変換します。
        /// </summary>
        /// <param name="targets">変換対象の文字列</param>
        /// <returns>変換後の言語リスト</returns>
        private List<DbItem.ItemLanguage> ToItemLanguage(string targets)
        {
            List<DbItem.ItemLanguage> il = new List<DbItem.ItemLanguage>();

            // Integers that are not defined in ItemLanguage are dropped rather than defaulted, so
            // if none are defined the result is an empty list.
            foreach (var target in targets.ToIntegerList())
            {
                if (Enum.IsDefined(typeof(DbItem.ItemLanguage), target))
                {
                    il.Add((DbItem.ItemLanguage)target);
                }
            }

            return il;
        }

        /// <summary>
        /// DBからの通知種別を変換します。
        /// </summary>
        /// <param name="target">変換対象の値</param>
        /// <returns>変換後の通知種別</returns>
        private ConetEnums.DeviceNotifyTypes ToNotifyType(int target)
        {
            // An undefined notification type falls back to Error.
            return Enum.IsDefined(typeof(ConetEnums.DeviceNotifyTypes), target) ? (ConetEnums.DeviceNotifyTypes)target : ConetEnums.DeviceNotifyTypes.Error;
        }
    }
}
