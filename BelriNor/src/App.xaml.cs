/*
 * Starts the application and handles its exit and any unhandled exceptions. The constructor
 * prepares paths, the log file and the display culture. OnStartup then either handles an
 * "ipChange" command line, which sets a network adapter's address and ends with an exit code, or
 * checks product information, shows a splash window, registers the exception handlers and opens
 * the main window. OnExit stops communication and releases the mutex; for ipChange runs it stops
 * there, and otherwise it closes any running communication mock processes, releases ownerships and
 * can relaunch the executable. Both exception handlers log the exception, show a message and then
 * end the process with code 1.
 */
using System;
using System.Threading;
using System.Windows;
using AldaTia.Logs;
using SolveRex;
using BelriNor.Model;
using BelriNor.Model.Managers;
using BelriNor.Properties;
using BelriNor.View;
using BelriNor.ViewModel;
using Solriro.Models.Managers;
using System.Windows.Threading;
using System.Management;
using System.Diagnostics;

namespace BelriNor
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Released, closed and cleared in OnExit, but only when it is not null.
        /// </summary>
        private static Mutex mutex;
        
        /// <summary>スプラッシュ ウィンドウ</summary>
        private SplashWindow splashWindow;

        /// <summary> コンストラクタ </summary>
        public App()
        {
            //new create path
            AppPath.Instance.CreatePath();
            // Set straight after CreatePath so that the start-up log line below, and every later
            // Print call, writes to the error log path.
            ConetLog.LogFilePath = AppPath.Instance.ErrorLogPath;
            ConetLog.Print(LogLevels.INFO, LogTypes.COMMON, "********** 通常起動 *************");
            // Runs in the constructor, before OnStartup creates any window or reads any resource
            // string, so those pick up the chosen culture.
            SetStartupCulture();
        }

        /// <summary>
        /// アプリを終了後に再起動するかどうか
        /// </summary>
        public static bool RestartAfterExit { get; set; }
        
        /// <summary>
        /// アプリの起動時に実行
        /// </summary>
        /// <param name="e">StartupEventArgs</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            // Stored so that OnExit can tell whether this run was an ipChange run.
            AppManager.Instance.HgArgs = e.Args;

            int exitCode;
            // CheckArgs returns false when no window should open; exitCode is then 0 or 1.
            if (!CheckArgs(e.Args, out exitCode))
            {
                Shutdown(exitCode);
                return;
            }

            // Without product information the app shows an information dialog and exits with code
            // 1 before any window is created.
            if (ConetManager.Instance.ProductInfo == null)
            {
                MessageDialog.ShowDialog(
                              MessageDialog.MessageTypes.Information,
                              BelriNor.Properties.Resources.MsgFailedGetProductInformation,
                              Current.MainWindow,
                              MessageDialog.DefaultButton.Default);
                Shutdown(1);
                return;
            }
            // The splash stays visible while MainWindow is constructed and is closed only after
            // the main window is shown.
            splashWindow = new SplashWindow();
            splashWindow.Show();

            ConetManager.Instance.MockPath = AppPath.Instance.MockPath;

            // Exceptions thrown before these handlers are registered are not routed to them.
            DispatcherUnhandledException += Application_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            RestartAfterExit = false;

            MainWindow = new MainWindow();
            MainWindow.Show();
            splashWindow.CloseSplash();
        }

        /// <summary>
        /// アプリの終了時に実行
        /// </summary>
        /// <param name="e">ExitEventArgs</param>
        protected override void OnExit(ExitEventArgs e)
        {
            // Communication is stopped first, before the mutex and the other resources are
            // released.
            ConetManager.Instance.StopConetComm();

            if (mutex != null)
            {
                mutex.ReleaseMutex();
                mutex.Close();
                mutex = null;
            }

            // On ipChange runs, OnExit skips the mock shutdown, the ownership release, the restart
            // and the final log line.
            string[] args = AppManager.Instance.HgArgs;
            if (args.Length > 0 && args[0] == "ipChange")
            {
                //IPアドレス変更時は終了しない
                return;
            }

            try
            {
                // Each matching process is asked to close its main window and given up to 10000 ms
                // (10 seconds); a process that is still running is logged and reported in a
                // message box.
                Process[] ps = Process.GetProcessesByName(@"HGComMock");
                foreach (Process p in ps)
                {
                    p.CloseMainWindow();
                    p.WaitForExit(10000);
                    if (p.HasExited)
                    {
                        ConetLog.Print(LogLevels.INFO, LogTypes.COMMON, "終了しました。");
                    }
                    else
                    {
                        ConetLog.Print(LogLevels.INFO, LogTypes.COMMON, "終了できませんでした。");
                        MessageBox.Show("問題が発生したため、通信モックが自動終了できませんでした。。\n通信モックの状態を確認してください。", "通信モックの自動終了失敗");
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure while finding or closing the processes is logged, and the rest of the
                // exit steps still run.
                ConetLog.Print(LogLevels.ERROR, LogTypes.COMMON, ex);
            }

            LockManager.Instance.ReleaseOwnerships();

            if (RestartAfterExit)
            {
                // Under a debugger no relaunch happens, and the final log line is skipped because
                // of the return.
                if (Debugger.IsAttached)
                {
                    MessageBox.Show(@"デバッガーで実行した場合は再起動できません。", string.Empty, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                // The first command-line element is the executable path, so the new process starts
                // without the current arguments.
                string exeName = Environment.GetCommandLineArgs()[0];
                Process.Start(exeName);
            }

            ConetLog.Print(LogLevels.INFO, LogTypes.COMMON, "********** 通常終了 *************");
        }

        /// <summary>
        /// Culture情報をセットする。
        /// 起動時だけ実行する。
        /// </summary>
        private void SetStartupCulture()
        {
            // A negative DisplayLanguage means no language is stored yet. For example, LCID 1028
            // becomes 2052, 1041 is kept, and an unlisted LCID such as 1036 becomes 1033. The
            // result is written back to the setting, so later starts take the else branch.
            System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.CurrentCulture;

            //言語表示用
            if (AppSettings.Instance.DisplayLanguage < 0)
            {
                switch (ci.LCID)
                {
                    case 1028: //zh-TW
                    case 3076: //en-HK
                    case 4100: //en-SG
                    case 5124: //en-MO
                    case 2052: //zh-CH
                        ci = new System.Globalization.CultureInfo(2052);
                        break;
                    case 1033: //en-US
                    case 1041: //ja-JP
                    case 1042: //ko-KR
                        break;
                    default:
                        ci = new System.Globalization.CultureInfo(1033);
                        break;
                }

                AppSettings.Instance.DisplayLanguage = ci.LCID;
            }
            else
            {
                ci = new System.Globalization.CultureInfo(AppSettings.Instance.DisplayLanguage);
            }

            // Threads that have no culture set explicitly use these defaults for both formatting
            // and resource lookup.
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = ci;
            System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = ci;
        }

        /// <summary>
        /// 画面スレッドハンドルされていない例外のイベントをハンドル
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                // Handled is set to true so that WPF's default handling does not take over; the
                // finally block still ends the process with code 1, even if logging or the dialog
                // throws.
                e.Handled = true;

                //ログ出力
                OutputExceptionLog(e.Exception);

                //メッセージダイアログ表示
                ShowExceptionMessageDialog(e.Exception);
            }
            finally
            {
                //予期せぬ箇所でのエラーのため終了
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// main.cs で明示的に ThreadException イベントをハンドルしなかったすべての例外をハンドル
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The exception came from a thread other than the UI thread. Invoke with Send priority
            // runs the logging and the dialog on the UI thread and blocks until they finish, and
            // only then does the process exit with code 1.
            try
            {
                //画面スレッドで実行
                Application.Current.Dispatcher.Invoke(
                            System.Windows.Threading.DispatcherPriority.Send,
                            new System.Windows.Threading.DispatcherOperationCallback(ThrowMainThreadException),
                            e.ExceptionObject);
            }
            finally
            {
                //予期せぬ箇所でのエラーのため終了
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// 画面スレッドの処理から例外をスローする
        /// </summary>
        /// <param name="arg">画面で利用するオブジェクトのArg</param>
        /// <returns>null</returns>
        private object ThrowMainThreadException(object arg)
        {
            // ExceptionObject need not be an Exception; in that case ex is null and
            // OutputExceptionLog writes its null warning.
            Exception ex = arg as Exception;

            //ログ出力
            OutputExceptionLog(ex);

            //メッセージダイアログ表示
            ShowExceptionMessageDialog(ex);

            return null;
        }

        /// <summary>
        /// 例外発生時にメッセージダイアログを表示する
        /// </summary>
        /// <param name="exObj">例外情報</param>
        private void ShowExceptionMessageDialog(Exception exObj)
        {
            // Without the main window and its view model (e.g. during start-up) a plain message box
            // is used instead of the view model's dialog.
            if (!(App.Current.MainWindow?.DataContext is ViewModel.MainWindowVm))
            {
                // Only the generic unknown-error message is shown; the exception details go to the
                // log alone.
                ConetLog.Print(LogLevels.WARN, LogTypes.COMMON, "[ViewCommand] Display Window is not exist.");
                MessageBox.Show(BelriNor.Properties.Resources.MsgErrorUnknown);
                return;
            }
            // Invoke puts the view model's dialog on the UI thread even when this method is called
            // from another thread.
            Current.Dispatcher.Invoke(
                           () => ((ViewModel.MainWindowVm)App.Current.MainWindow.DataContext)
                           .ShowMessageDialog(BelriNor.Properties.Resources.MsgErrorUnknown, MessageDialog.MessageTypes.Information));
        }

        /// <summary>
        /// 例外を作成するログ出力処理を行う
        /// </summary>
        /// <param name="exObj">エラー</param>
        private void OutputExceptionLog(Exception exObj)
        {
            // Each check returns early with its own warning, and the first two warnings already
            // include ToString. A plain ToString entry is written only when Message and
            // InnerException are both non-null.
            if (exObj == null)
            {
                ConetLog.Print(LogLevels.WARN, LogTypes.COMMON, "[ViewCommand] err is null.");
                return;
            }
            if (exObj.Message == null)
            {
                ConetLog.Print(LogLevels.WARN, LogTypes.COMMON, "[ViewCommand] err.Message is null. ex ToString:" + exObj.ToString());
                return;
            }
            if (exObj.InnerException == null)
            {
                ConetLog.Print(LogLevels.WARN, LogTypes.COMMON, "[ViewCommand] err.InnerException is null. ex ToString" + exObj.ToString());
                return;
            }

            ConetLog.Print(LogLevels.WARN, LogTypes.COMMON, exObj.ToString());
        }

        /// <summary>
        /// Returns true to continue a normal start. For "ipChange" the arguments are read by
        /// position: [1] MAC address, [2] adapter name, [3] IP address, [4] subnet mask, [5]
        /// gateway, which may be empty.
        /// </summary>
        private bool CheckArgs(string[] e, out int exitCode)
        {
            exitCode = 1;
            if (e.Length == 0)
            {
                return true;
            }

            // Any first argument other than "ipChange" lets the start go ahead unchanged.
            if (e[0] == "ipChange")
            {
                using (ManagementClass cls = new ManagementClass("Win32_NetworkAdapterConfiguration"))
                {
                    using (ManagementObjectCollection objCol = cls.GetInstances())
                    {
                        foreach (var obj in objCol)
                        {
                            ManagementObject instance = obj as ManagementObject;
                            ManagementObject obj1 = instance;
                            {

                                // Adapters are matched by exact string equality between their
                                // MACAddress and the given argument.
                                if (instance != null && obj1["MACAddress"] as string == e[1])
                                {
                                    // IPアドレスを自動取得に戻しておく
                                    using (Process p = new Process())
                                    {
                                        // Quotes in the name are removed and the name is quoted
                                        // again for netsh, which first puts the adapter back on
                                        // DHCP.
                                        string adapterName = (e[2] ?? string.Empty).Replace("\"", string.Empty);
                                        p.StartInfo.FileName = @"netsh";
                                        p.StartInfo.Arguments = string.Format(@"interface ip set address ""{0}"" dhcp", adapterName);
                                        p.StartInfo.CreateNoWindow = true;
                                        p.StartInfo.UseShellExecute = false;
                                        p.StartInfo.RedirectStandardOutput = true;
                                        p.Start();
                                        // Reading to the end waits until netsh has closed its
                                        // output, so DHCP is set before EnableStatic runs.
                                        string s = p.StandardOutput.ReadToEnd();
                                    }

                                    ManagementBaseObject param = obj1.GetMethodParameters("EnableStatic");
                                    param["IPAddress"] = new string[] { e[3] };
                                    param["SubnetMask"] = new string[] { e[4] };
                                    ManagementBaseObject result = obj1.InvokeMethod("EnableStatic", param, null);

                                    // A returnValue of 0 counts as success, and the gateway is
                                    // only set when the static address succeeded and a gateway was
                                    // given.
                                    long returnValue = Convert.ToInt64(result["returnValue"]);
                                    if (returnValue == 0 && !string.IsNullOrEmpty(e[5]))
                                    {
                                        ManagementBaseObject gwParam = obj1.GetMethodParameters("SetGateways");
                                        gwParam["DefaultIPGateway"] = new string[] { e[5] };
                                        ManagementBaseObject gwResult = obj1.InvokeMethod("SetGateways", gwParam, null);
                                        returnValue = Convert.ToInt64(gwResult["returnValue"]);
                                    }
                                    // exitCode becomes 0 only when the last call returned 0. For
                                    // example, if EnableStatic returns 0 but SetGateways returns
                                    // nonzero, exitCode stays 1, and it also stays 1 when no
                                    // adapter matched.
                                    if (returnValue == 0)
                                    {
                                        exitCode = 0;
                                    }
                                }
                            }
                        }
                    }
                }
                // An ipChange run always returns false, so no window opens and OnStartup shuts
                // down with exitCode.
                return false;
            }
            return true;
        }
    }
}
