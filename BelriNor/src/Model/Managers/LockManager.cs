/*
 * Holds named system-wide mutexes so that each name can be claimed by only one holder across
 * processes. GetOwnership creates an initially owned mutex named Global\ followed by a hash of the
 * name. It keeps the mutex only when this call created it; if the mutex already exists, false is
 * returned. Held mutexes stay in a dictionary until ReleaseOwnership, ReleaseOwnerships or the
 * finalizer closes them.
 */
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using AldaTia.Logs;
using BelriNor.Utilities.Helpers;

namespace BelriNor.Model.Managers
{
    /// <summary>
    /// Mutex制御
    /// </summary>
    public class LockManager
    {
        /// <summary>
        /// シングルトン用
        /// </summary>
        private static LockManager instance;

        /// <summary>
        /// Gets インスタンス
        /// </summary>
        public static LockManager Instance
        {
            // The instance is created lazily on first access.
            get
            {
                if (instance == null)
                {
                    instance = new LockManager();
                }

                return instance;
            }
        }

        /// <summary>
        /// プレフィックス
        /// </summary>
        private readonly string mutexPrefix = "Global";

        /// <summary>
        /// 管理dictionary
        /// </summary>
        private Dictionary<string, Mutex> ownerships = new Dictionary<string, Mutex>();

        /// <summary>
        /// Initializes a new instance of the <see cref="LockManager"/> class.
        /// コンストラクタ
        /// </summary>
        private LockManager()
        {
        }

        ~LockManager()
        {
            // Closes any handles still held when the object is finalized.
            this.ReleaseOwnerships();
        }

        /// <summary>
        /// ミューテックスが存在しているかどうか
        /// </summary>
        /// <param name="name">名前</param>
        /// <returns>存在している場合:true 存在していない場合:false</returns>
        public bool IsOwnership(string name)
        {
            // This reflects only mutexes held through this instance, not ones created by other
            // processes.
            return this.ownerships.ContainsKey(name);
        }

        /// <summary>
        /// 所有権を取得する
        /// </summary>
        /// <param name="name">名前</param>
        /// <returns>取得成功したかどうか</returns>
        public bool GetOwnership(string name)
        {
            bool result;
            Mutex mutex = null;
            try
            {
                MutexSecurity mutexSecurity = new MutexSecurity();
                // Granting Everyone full control lets processes running under other accounts open
                // the same name.
                mutexSecurity.AddAccessRule(new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow));
                string mutexName = this.CreateMutexName(name);
                // With initiallyOwned true, result is true only when this call created the mutex,
                // and only then does the calling thread own it.
                mutex = new Mutex(true, mutexName, out result, mutexSecurity);
                if (!result)
                {
                    // すでに作成されている
                    if (mutex != null)
                    {
                        // The handle to the existing mutex is closed without ever owning it.
                        mutex.Close();
                    }

                    return false;
                }

                this.ownerships.Add(name, mutex);
            }
            catch (System.Exception ex)
            {
                ConetLog.Print(LogLevels.Error, LogTypes.SystemError, "Mutexの生成に失敗 msg:" + ex.Message, 2);
                if (mutex != null)
                {
                    mutex.Close();
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// 所有権を開放する
        /// </summary>
        /// <param name="name">名前</param>
        public void ReleaseOwnership(string name)
        {
            if (this.ownerships.ContainsKey(name))
            {
                // Closing the handle lets the name be claimed again once no other handles to it
                // remain.
                this.ownerships[name].Close();
                this.ownerships.Remove(name);
            }
        }

        /// <summary>
        /// 所有権を開放する
        /// </summary>
        public void ReleaseOwnerships()
        {
            foreach (var mutex in this.ownerships)
            {
                // Every held handle is closed before the dictionary is emptied, so IsOwnership
                // returns false for all names afterwards.
                mutex.Value.Close();
            }

            this.ownerships.Clear();
        }

        /// <summary>
        /// ミューテックス名を作成する
        /// </summary>
        /// <param name="name">名前</param>
        /// <returns>ミューテックス名</returns>
        private string CreateMutexName(string name)
        {
            string hash = HashHelper.CreateHash(name, string.Empty, Encoding.Unicode);
            // The Global\ prefix places the mutex in the global kernel namespace shared by all
            // sessions.
            return this.mutexPrefix + "\\" + hash;
        }
    }
}
