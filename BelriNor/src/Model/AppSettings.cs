/*
 * Keeps the application's startup settings as one shared object that is read from and written back
 * to "appSettings.config" in the system folder. The first read of Instance loads the file,
 * retrying up to three times, and falls back to defaults that it writes out at once. It then sets
 * up a file watcher so that later edits to the file are read back in. Each persisted setter saves
 * the whole object as XML, but only after the first load has finished. The isLoad flag keeps the
 * constructor and the copying done by Load from starting those saves.
 */
using AldaTia.Logs;
using AldaTia.Utilities.Helpers;
using BelriNor.Model.Managers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;

namespace BelriNor.Model
{
    /// <summary>
    /// アプリ起動情報に関する設定情報クラス
    /// </summary>
    [DataContract(IsReference = true)]
    public class AppSettings
    {
        /// <summary>
        /// Process-wide lock taken by Save, so two saves in this process never write the file at
        /// the same time.
        /// </summary>
        static readonly object FileLockObject = new object();
        /// <summary>
        /// ファイル名
        /// </summary>
        static readonly string FileName = "appSettings.config";
        /// <summary>
        /// フルパス
        /// </summary>
        static readonly string FilePath = Path.Combine(AppPath.Instance.SystemPath, FileName);

        /// <summary>
        /// クラスインスタンス
        /// </summary>
        static AppSettings instance = null;

        #region Datamemberにしないプロパティなどのメンバ

        /// <summary>
        /// ローディング中かどうかのフラグ
        /// </summary>
        bool isLoad = false;

        /// <summary>
        /// 設定ファイルの変更監視
        /// </summary>
        FileSystemWatcher fileWatcher;
        #endregion

        #region コンストラクタ

        private AppSettings()
        {
            LastFilePath = string.Empty;
            // -1 is the default language value given to a new settings object before anything is
            // stored.
            DisplayLanguage = -1;
            IsWriteLock = false;
            WriteLockPassword = string.Empty;
            QuickAccessMenuCheckStatus = new List<int>();
            ConetDeviceLabelDictionary = new Dictionary<string, string>();
        }
        #endregion

        #region イベント

        /// <summary>
        /// アプリケーション設定ファイル 変更時イベント
        /// </summary>
        public event EventHandler EventSettingsFileChanged;
        #endregion

        #region 静的プロパティ

        /// <summary>
        /// クラスインスタンス
        /// </summary>
        public static AppSettings Instance
        {
            // Builds the instance only on the first read; every later read returns the same object
            // with no file access.
            get
            {
                if (instance == null)
                {
                    byte retryCount = 0;
                    // Up to three attempts. An IOException waits 100 ms and tries again. Any other
                    // exception is logged and ends the loop, and so does a successful read. For
                    // example, three IOExceptions in a row cost about 300 ms before falling
                    // through to the defaults.
                    while (retryCount < 3)
                    {
                        try
                        {
                            retryCount += 1;
                            instance = FileHelper.Deserialize<AppSettings>(FilePath ?? "") as AppSettings;
                        }
                        catch (Exception e)
                        {
                            if (e is IOException)
                            {
                                Thread.Sleep(100);
                                continue;
                            }

                            ConetLog.Print(LogLevels.DEBUG, LogTypes.ExceptionOccurrence, "読み込み時にエラー発生\r\nmsg" + e.Message);
                        }

                        break;
                    }
                    // Reached when the file could not be read or gave back nothing usable. The
                    // defaults are saved straight away so the file exists from then on.
                    if (instance == null)
                    {
                        instance = new AppSettings();

                        // isLoad is still false here, so the setters did not save; this explicit
                        // call is the only write of the defaults.
                        instance.Save();
                    }

                    //AppSettingsの保存しないメンバを設定する
                    InitializetionForNoSaveProperty(instance);

                    // Watches only last-write changes to this one file name. Writes made by Save
                    // match the same filter and will also raise Changed.
                    if (instance.fileWatcher == null)
                    {
                        instance.fileWatcher = new FileSystemWatcher();
                        instance.fileWatcher.Path = AppPath.Instance.SystemPath;
                        //filewassatcherが発生する契機
                        instance.fileWatcher.NotifyFilter = (NotifyFilters.LastWrite);
                        instance.fileWatcher.Filter = AppSettings.FileName;

                        //イベントハンドラの追加
                        instance.fileWatcher.Changed += instance.FileWatcher_Changed;

                        //ファイルシステムの監視を開始する
                        instance.fileWatcher.EnableRaisingEvents = true;
                    }
                    // Setting this last turns on saving in the setters, once loading and the
                    // watcher setup are done.
                    instance.isLoad = true;
                }
                return instance;
            }
        }
        #endregion

        #region パブリックプロパティ

        /// <summary>
        /// アプリケーションの最後に開いたファイルのパスを表すパブリックプロパティ
        /// </summary>
        public string LastFilePath { get; set; }

        /// <summary>
        /// ファイルをオープンしているかどうか
        /// </summary>
        public bool IsOpened
        {
            get
            {
                return (LastFilePath != string.Empty);
            }
        }

        /// <summary>
        /// アプリケーションで保持しているファイルが読み取り専用かどうか
        /// </summary>
        public bool IsFileReadOnlyOpen
        {
            get
            {
                // A file counts as read-only when one is open but LockManager does not report
                // ownership of its path.
                return (IsOpened && !(Managers.LockManager.Instance.IsOwnership(LastFilePath)));
            }
        }

        /// <summary>
        /// 表示言語
        /// </summary>
        [DataMember]
        public int DisplayLanguage
        {
            get
            {
                return displayLanguage;
            }
            set
            {
                displayLanguage = value;

                // Each persisted setter works this way: it stores the value, then saves the whole
                // object unless a load is still running.
                if (isLoad) { Save(); }
            }
        }

        /// <summary>
        /// 書き込み許可のロックオン
        /// </summary>
        [DataMember]
        public bool IsWriteLock
        {
            get
            {
                return isWriteLock;
            }
            set
            {
                isWriteLock = value;

                if (isLoad) { Save(); }
            }
        }

        /// <summary>
        /// 書き込み許可のロックオンパスワード
        /// </summary>
        [DataMember]
        public string WriteLockPassword
        {
            get
            {
                return writeLockPassword;
            }
            set
            {
                writeLockPassword = value;

                if (isLoad) { Save(); }
            }
        }

        /// <summary>
        /// クイックアクセスメニューのチェック状態
        /// </summary>
        [DataMember]
        public List<int> QuickAccessMenuCheckStatus
        {
            get
            {
                return quickAccessMenuCheckStatus;
            }
            set
            {
                quickAccessMenuCheckStatus = value;

                if (isLoad) { Save(); }
            }
        }

        private bool isWriteLock;
        private string writeLockPassword;
        private List<int> quickAccessMenuCheckStatus;
        private PXUserZoneSetting pxUserZoneSetting;

        /// <summary>
        /// PXユーザ領域設定
        /// </summary>
        [DataMember]
        public PXUserZoneSetting PXUserZoneSetting
        {
            get
            {
                if (pxUserZoneSetting == null)
                {
                    pxUserZoneSetting = new PXUserZoneSetting();
                }
                // A missing value is created on demand, and callers always get a deep copy.
                // Changing the returned object does not change the stored one. To store a change,
                // callers must assign it back through the setter, which also saves.
                return DeepCopyHelper.DeepCopy<PXUserZoneSetting>(pxUserZoneSetting);
            }
            set
            {
                pxUserZoneSetting = value;

                if (isLoad) { Save(); }
            }
        }

        /// <summary>
        /// Conetデバイスラベル情報 Key:IOLink端子情報、Value:ラベル
        /// </summary>
        [DataMember]
        Dictionary<string, string> ConetDeviceLabelDictionary { get; set; }

        private int displayLanguage;

        #endregion

        #region パブリックメソッド

        /// <summary>
        /// ラベル情報取得
        /// </summary>
        /// <param name="key">検索キー</param>
        /// <returns>ラベル文字列</returns>
        public string GetLabel(string key)
        {
            // Covers a dictionary that is null, for example after Load copies a null one across,
            // so that lookups never throw here.
            if (ConetDeviceLabelDictionary == null)
            {
                // nullなら初期化をしてお出しする。
                ConetDeviceLabelDictionary = new Dictionary<string, string>();
            }

            if (!ConetDeviceLabelDictionary.ContainsKey(key))
            {
                // 対象なし
                // 空を返す
                return string.Empty;
            }

            // 対象あり返却
            return ConetDeviceLabelDictionary[key];
        }

        /// <summary>
        /// ラベル情報登録
        /// </summary>
        /// <param name="key">Keyと上位と下位が一緒になった文字列</param>
        /// <param name="label">ラベル文字列</param>
        public void SetLabel(string key, string label)
        {
            // Adds a new key or replaces an existing label. A null key makes the Dictionary throw.
            if (ConetDeviceLabelDictionary == null)
            {
                // nullなら初期化をしてお出しする。
                ConetDeviceLabelDictionary = new Dictionary<string, string>();
            }

            if (!ConetDeviceLabelDictionary.ContainsKey(key))
            {
                // キーの登録
                ConetDeviceLabelDictionary.Add(key, label);
            }
            else
            {
                ConetDeviceLabelDictionary[key] = label;
            }
            // Label changes are saved at once, like the setters.
            if (isLoad) { Save(); }
        }

        /// <summary>
        /// AppSettings情報を読み込みする
        /// </summary>
        /// <returns>成否</returns>
        public bool Load()
        {
            byte retryCount = 0;
            // Up to three attempts. A null result or an IOException waits 100 ms and tries again.
            // Any other exception is logged and returns false. When all attempts fail only in
            // those retryable ways, the method still returns true and leaves the current values as
            // they are.
            while (retryCount < 3)
            {
                try
                {
                    retryCount += 1;
                    var result = FileHelper.Deserialize<AppSettings>(FilePath ?? "") as AppSettings;
                    if (result != null)
                    {
                        // Load copies into the shared instance, not into this. Clearing isLoad
                        // stops each setter below from saving again while the file is being copied
                        // in. LastFilePath is not copied, so it keeps its value.
                        AppSettings.instance.isLoad = false;
                        AppSettings.instance.DisplayLanguage = result.DisplayLanguage;
                        AppSettings.instance.IsWriteLock = result.IsWriteLock;
                        AppSettings.instance.WriteLockPassword = result.WriteLockPassword;
                        AppSettings.instance.QuickAccessMenuCheckStatus = result.QuickAccessMenuCheckStatus;
                        // The getter on result returns a deep copy, so the instance holds its own
                        // copy of the loaded object.
                        AppSettings.instance.PXUserZoneSetting = result.PXUserZoneSetting;
                        AppSettings.instance.ConetDeviceLabelDictionary = result.ConetDeviceLabelDictionary;
                        break;
                    }
                    else
                    {
                        Thread.Sleep(100);
                        continue;
                    }
                }
                catch (Exception e)
                {
                    if (e is IOException)
                    {
                        // 他プロセスロック時は、タイムアウトまでリトライする
                        Thread.Sleep(100);
                        continue;
                    }

                    ConetLog.Print(LogLevels.DEBUG, LogTypes.ExceptionOccurrence, "読み込み時にエラー発生\r\nmsg" + e.Message);
                    return false;
                }
                finally
                {
                    // Runs after every attempt, retries included, so saving is turned back on
                    // whatever the outcome.
                    instance.isLoad = true;
                }
            }
            return true;
        }
        #endregion

        #region プライベートメソッド

        /// <summary>
        /// AppSettingsの一時的なメンバを初期化する。 
        /// </summary>
        /// <param name="appSettings">初期化する対象のアプリ設定情報</param>
        static void InitializetionForNoSaveProperty(AppSettings appSettings)
        {
            //ファイル情報内では指定の数値を空にしておく（何かの気まぐれでファイルがオープンされないように）
            appSettings.LastFilePath = string.Empty;
        }

        /// <summary>
        /// AppSettings情報を保存する
        /// </summary>
        void Save()
        {
            // Always serializes AppSettings.instance, not this. Up to three XML writes are tried,
            // with 100 ms between failures. After the third failure it gives up and logs only; the
            // settings stay in memory but are not written.
            lock (FileLockObject)
            {
                // リトライ回数
                byte retryCount = 0;
                while (retryCount < 3)
                {
                    // 最大3回
                    retryCount += 1;

                    // 書き込み成功したので処理終了
                    if (FileHelper.Serialize<AppSettings>(
                        AppSettings.instance, 
                        FilePath ?? "", 
                        FileHelper.SerializeFormat.Xml,
                        null,
                        null, 
                        null))
                    {
                        break;
                    }
                    // A failed save is logged only at debug level, and the program carries on.
                    ConetLog.Print(LogLevels.DEBUG, LogTypes.ExceptionOccurrence, "通常は保存できるファイル。できなくても、ユーザ設定が保存されないが継続は可能");

                    // 100ms待つ
                    System.Threading.Thread.Sleep(100);
                    // リトライ
                }
            }
        }

        /// <summary>
        /// FileWatcher_Changed
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベントデータ</param>
        void FileWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            // 設定情報読み込み
            Load();

            // フラグ変更通知
            EventSettingsFileChanged?.Invoke(this, null);
        }
        #endregion
    }
}
