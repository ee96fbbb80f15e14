/*
 * Runs one background polling loop for the life of the process, started when the singleton is
 * created. Every pass, about 20 ms apart, reads tree values and IO indicators from either the
 * selected device or all edited online devices, then raises EventFast. After more than a second a
 * pass also reads errors and alarms and raises EventSlow. After more than ten seconds it reloads
 * settings, reads device info and raises EventVerySlow. While IsEnabled is false, no device is
 * read and only the fast and slow events fire, with Running false.
 */
using System.Diagnostics;
using System.Threading;
using BelriNor.Model.Managers;
using Solriro.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelriNor.Model.Managers
{
    /// <summary>
    /// ポーリング管理
    /// </summary>
    public class PollingManager
    {
        public const int ControllerCommunicationsErrorCounterMaxUseByDialog = 5;

        /// <summary>
        /// シングルトン用
        /// </summary>
        private static PollingManager instance;

        /// <summary>
        /// 有効かどうか
        /// </summary>
        public bool IsEnabled { get; set; } = true;

        /// <summary>
        /// ポーリング中かどうか
        /// </summary>
        public bool IsRunning { get; set; } = true;

        /// <summary>
        /// Fastイベント
        /// </summary>
        public event EventHandler<PollingEventArgs> EventFast;

        /// <summary>
        /// Slowイベント
        /// </summary>
        public event EventHandler<PollingEventArgs> EventSlow;

        /// <summary>
        /// VerySlowイベント
        /// </summary>
        public event EventHandler<PollingEventArgs> EventVerySlow;

        /// <summary>
        /// Slowストップウォッチ
        /// </summary>
        private readonly Stopwatch slowStopwatch = new Stopwatch();

        /// <summary>
        /// VerySlowストップウォッチ
        /// </summary>
        private readonly Stopwatch verySlowStopwatch = new Stopwatch();

        /// <summary>
        /// Initializes a new instance of the <see cref="PollingManager"/> class.
        /// コンストラクタ
        /// </summary>
        private PollingManager()
        {
            // The constructor starts the loop, and StartPoling returns at its first await, so
            // construction does not block.
            this.StartPoling();
        }

        /// <summary>
        /// Gets インスタンス
        /// </summary>
        public static PollingManager Instance
        {
            // The instance is created lazily, and that first access also starts polling.
            get
            {
                if (instance == null)
                {
                    instance = new PollingManager();
                }

                return instance;
            }
        }

        /// <summary>
        /// Gets or sets ポーリング割合を設定する
        /// </summary>
        public int ReadTreeValue { get; set; }

        /// <summary>
        /// Gets or sets ポーリング割合を設定する
        /// </summary>
        public int ReadAllTreeValue { get; set; }

        /// <summary>
        /// Gets or sets ポーリング割合を設定する
        /// </summary>
        public int ReadIoIndictor { get; set; }

        /// <summary>
        /// Gets or sets ポーリング割合を設定する
        /// </summary>
        public int ReadDeviceErrorAndAlarm { get; set; }

        /// <summary>
        /// Gets or sets ポーリング割合を設定する
        /// </summary>
        public int ReadAllDeviceErrorAndAlarm { get; set; }

        /// <summary>
        /// Gets or sets ポーリング割合を設定する
        /// </summary>
        public int ReadAllInfo { get; set; }

        /// <summary>
        /// ポーリングスタート
        /// </summary>
        private async void StartPoling()
        {
            // Task.Run keeps the endless loop off the caller's thread. The loop never returns
            // normally; if a pass throws, the exception is logged and the loop is started again.
            while (true)
            {
                try
                {
                    await Task.Run(() =>
                    {
                        this.Execute();
                    });
                }
                catch (Exception ex)
                {
                    // After logging, the loop calls Execute again. That pass waits another 500 ms,
                    // and calling Start on a running stopwatch has no effect, so elapsed times
                    // carry over.
                    AldaTia.Logs.ConetLog.Print(AldaTia.Logs.LogLevels.Error, AldaTia.Logs.LogTypes.Error, ex);
                }
            }
        }

        /// <summary>
        /// 実行
        /// </summary>
        private void Execute()
        {
            // ストップウォッチ開始
            this.slowStopwatch.Start();

            // 一定期間待機させる
            System.Threading.Thread.Sleep(500);

            // The slow stopwatch already holds about 500 ms when the loop starts, so the first
            // slow pass comes roughly half a second into polling, while the very slow one waits
            // the full 10 s.
            this.verySlowStopwatch.Start();
            while (true)
            {
                // The disabled branch polls every 50 ms without touching devices. The very slow
                // stopwatch keeps running, so re-enabling after more than 10 s triggers a very
                // slow pass on the first enabled cycle.
                if (!this.IsEnabled)
                {
                    this.IsRunning = false;

                    PollingEventArgs e = new PollingEventArgs
                    {
                        Running = false,
                    };

                    // Fast更新処理
                    this.EventFast?.Invoke(this, e);

                    // Slow更新処理
                    if (this.slowStopwatch.ElapsedMilliseconds > 1000)
                    {
                        // Slow更新処理
                        this.EventSlow?.Invoke(this, e);
                        this.slowStopwatch.Restart();
                    }

                    System.Threading.Thread.Sleep(50);
                    continue;
                }

                // IsRunning is set back to true on every enabled pass, so it mirrors IsEnabled
                // with at most one pass of delay.
                this.IsRunning = true;

                PollingEventArgs args = new PollingEventArgs
                {
                    Running = true,
                };

                // 選択されているデバイス取得
                var selectedDevice = AppManager.Instance.SelectedDevice;

                // 編集中のデバイスの一覧を取得
                List<ConetDevice> editDevices = null;
                // The copy is taken while holding a lock on the EditDevices list itself, so the
                // parallel reads below iterate a snapshot rather than the shared list.
                lock (AppManager.Instance.EditDevices)
                {
                    editDevices = new List<ConetDevice>(AppManager.Instance.EditDevices);
                }

                // ポーリング割合が 1以上ならば,すべてのデバイスにたして実行
                if (this.ReadAllTreeValue > 0)
                {
                    // Any value above zero turns this on, and it takes precedence over
                    // ReadTreeValue, so only all-device reads happen when both are set. Collapsed
                    // HGUnit and IOLinkMasterLG2 devices are skipped, and other device types have
                    // no expansion check.
                    Parallel.ForEach(editDevices, device =>
                    {
                        if (device is HGUnit hgUnit)
                        {
                            if (!hgUnit.IsExpanded)
                            {
                                return;
                            }
                        }
                        else if (device is IOLinkMasterLG2 ioLinkMasterLG2)
                        {
                            if (!ioLinkMasterLG2.IsExpanded)
                            {
                                return;
                            }
                        }

                        if (device.IsOnline)
                        {
                            if (device is IMonitor d)
                            {
                                d.ReadTreeValue();
                            }
                        }
                    });
                }
                else if (this.ReadTreeValue > 0)
                {
                    // The ?.IsOnline == true test treats a null selection as offline.
                    if (selectedDevice?.IsOnline == true)
                    {
                        if (selectedDevice is IMonitor monitor)
                        {
                            monitor.ReadTreeValue();
                        }
                    }
                }

                // IOインジケータ値をよみこむ
                if (this.ReadIoIndictor > 0)
                {
                    // IO indicators are read only from the selected device; no all-device variant
                    // exists.
                    if (selectedDevice?.IsOnline == true)
                    {
                        if (selectedDevice is IMonitor monitor)
                        {
                            monitor.ReadIoIndicator();
                        }
                    }
                }

                // Fast更新処理
                this.EventFast?.Invoke(this, args);

                // Slow更新処理
                if (this.slowStopwatch.ElapsedMilliseconds > 1000)
                {
                    // ポーリング割合が 1以上ならば,すべてのデバイスにたして実行
                    if (this.ReadAllDeviceErrorAndAlarm > 0)
                    {
                        // As with tree values, the all-device read replaces the selected-device
                        // read, but without any expansion check.
                        Parallel.ForEach(editDevices, device =>
                        {
                            if (device.IsOnline)
                            {
                                if (device is IMaintenance d)
                                {
                                    d.ReadErrorAndAlarm();
                                }
                            }
                        });
                    }
                    else if (this.ReadDeviceErrorAndAlarm > 0)
                    {
                        if (selectedDevice?.IsOnline == true)
                        {
                            if (selectedDevice is IMaintenance maintenance)
                            {
                                maintenance.ReadErrorAndAlarm();
                            }
                        }
                    }

                    // Slow更新処理
                    this.EventSlow?.Invoke(this, args);
                    // The restart happens after the reads and the event, so the interval counts
                    // from the end of this pass, and a slow pass that takes long delays the next
                    // one.
                    this.slowStopwatch.Restart();
                }

                // VerySlow
                if (this.verySlowStopwatch.ElapsedMilliseconds > 10000)
                {
                    // ポーリング割合が 1以上ならば,すべてのデバイスにたして実行
                    if (this.ReadAllInfo > 0)
                    {
                        // 設定更新
                        AppSettings.Instance.Load();

                        // Settings reload and device info reads happen only when ReadAllInfo is
                        // above zero, yet EventVerySlow still fires every 10 s either way.
                        Parallel.ForEach(editDevices, device =>
                        {
                            if (device.IsOnline)
                            {
                                if (device is IMaintenance maintenance)
                                {
                                    maintenance.ReadInfo();
                                }
                            }
                        });
                    }

                    // VerySlow更新処理
                    this.EventVerySlow?.Invoke(this, args);
                    // Like the slow restart, this counts the next 10 s from the end of the reads
                    // and the handlers.
                    this.verySlowStopwatch.Restart();
                }

                // The real fast period is 20 ms plus the time taken by the reads and the event
                // handlers, which run synchronously on this background thread.
                System.Threading.Thread.Sleep(20);
            }
        }
    }
}
