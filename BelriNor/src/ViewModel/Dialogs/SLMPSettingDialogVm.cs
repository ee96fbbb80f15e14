/*
 * Edits the SLMP client and server communication settings of the currently selected HLG
 * controller, then writes them to the device and starts or stops remote RUN. Bound properties read
 * and write controller.SLMPDisplaySettings, and IsModified asks the controller whether they differ
 * from the device values. The constructor fills the network and node combo selections from
 * controller.SLMPSettings. Write, Run and Stop follow the same path: validate, ask for
 * confirmation, pause polling, run device I/O in Task.Run behind a splash, then resume polling. A
 * slow polling handler, registered in EnterDialog, refreshes the run status and closes the dialog
 * on a read failure. The view must set the message, splash and close delegates before any command
 * runs.
 */
using AldaTia.Logs;
using AldaTia.Utilities.Attributes;
using static SolveRex.MessageDialog;
using SolveRex.ViewModel;
using BelriNor.Drivers.HLG.Command;
using BelriNor.Model;
using BelriNor.Model.Managers;
using BelriNor.Properties;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace BelriNor.ViewModel.Dialogs
{
    /// <summary>
    /// SLMPダイアログのVMクラス。
    /// </summary>
    public class SLMPSettingDialogVm : ViewModelBase, IDialogVm
    {
        #region "フィールド"
        /// <summary>
        /// HLGコントローラー。
        /// </summary>
        private readonly Model.HLGController controller;

        /// <summary>
        /// 接続ノードの場合のネットワーク番号。
        /// </summary>
        private readonly byte networkNoForConnectionNode;

        /// <summary>
        /// 一時保管したサーバ(Ethernetポート)宛先ネットワーク番号。
        /// </summary>
        private byte dstNetworkNoValueAssign;

        /// <summary>
        /// 一時保管したサーバ(Ethernetポート)宛先ノード番号。
        /// </summary>
        private byte dstNodeNoValueAssign;

        /// <summary>
        /// 一時保管したクライアント(Ethernetポート)接続先ネットワーク番号。
        /// </summary>
        private byte serverNetworkNoValueAssign;

        /// <summary>
        /// 一時保管したクライアント(Ethernetポート)接続先ノード番号。
        /// </summary>
        private byte serverNodeNoValueAssign;

        /// <summary>
        /// デバイスメモリ終了アドレス。
        /// </summary>
        private int endRegisterNo;

        /// <summary>
        /// 選択中のタブ。
        /// </summary>
        private Tabs selectedTab;

        /// <summary>
        /// 接続ノードの場合のノード番号の文言。
        /// </summary>
        private List<string> nodeNoRangeItemsForConnectionNode;

        /// <summary>
        /// 接続ノード以外を指定した場合のノード番号の文言。
        /// </summary>
        private List<string> nodeNoRangeItemsForOtherThanConnectionNode;

        /// <summary>
        /// ネットワーク番号の文言。
        /// </summary>
        private List<string> networkNoRangeItems;

        /// <summary>
        /// ポーリングエラー時のメッセージ表示を実施済みかどうか。
        /// </summary>
        private bool isGettingErrorPolling;

        /// <summary>
        /// 接続ノード以外を指定した場合の、ネットワーク番号の最小値。
        /// </summary>
        private readonly byte networkNoMinForOtherThanConnectionNode = 1;

        /// <summary>
        /// 接続ノード以外を指定した場合の、ネットワーク番号の最大値。
        /// </summary>
        private readonly byte networkNoMaxForOtherThanConnectionNode = 239;

        /// <summary>
        /// 接続ノード以外を指定した場合の、接続する機器が持つノード番号の最小値。
        /// </summary>
        private readonly byte nodeNoMinForOtherNode = 1;

        /// <summary>
        /// 接続ノード以外を指定した場合の、接続する機器が持つノード番号の最大値。
        /// </summary>
        private readonly byte nodeNoMaxForOtherNode = 120;

        /// <summary>
        /// 指定管理ノードの場合のノード番号。
        /// </summary>
        private readonly byte nodeNoForDesignatedManagementNode = 125;

        /// <summary>
        /// 現用系管理ノードを指定した場合のノード番号。
        /// </summary>
        private readonly byte nodeNoForCurrentManagementNode = 126;

        /// <summary>
        /// 接続ノードの場合のノード番号。
        /// </summary>
        private readonly byte nodeNoForConnectionNode = 255;

        /// <summary>
        /// サーバ(Ethernetポート)宛先IPアドレスが比較の値より小さいかどうか。
        /// </summary>
        private readonly string dstIpAddressLessThan = "0.0.0.0";

        /// <summary>
        /// レジスタ開始番号の最大値。
        /// </summary>
        /// <remarks>HLG機器限界ではなくSLMP限界の値。</remarks>
        private readonly int registerMaximum = 16777215; // 0xFFFFFF

        /// <summary>
        /// 文字列「改行」。
        /// </summary>
        private readonly string newLine = "\r\n";

        /// <summary>
        /// 選択しているネットワーク番号の文言。
        /// </summary>
        private string selectedServerNetworkNoRange = string.Empty;

        /// <summary>
        /// 選択しているノード番号の文言。
        /// </summary>
        private string selectedServerNodeNoRange = string.Empty;

        /// <summary>
        /// 選択している宛先ネットワーク番号の文言。
        /// </summary>
        private string selectedDstNetworkNoRange = string.Empty;

        /// <summary>
        /// 選択している宛先ノード番号の文言。
        /// </summary>
        private string selectedDstNodeNoRange = string.Empty;

        /// <summary>
        /// ポーリングでエラーになった場合にダイアログを閉じるかどうか。
        /// </summary>
        private bool canPollingErrorCloseSLMPDialog = true;
        #endregion

        /// <summary>
        /// 宛先ノード番号の文言。
        /// </summary>
        public List<string> DstNodeNoRangeItems { get; private set; } = new List<string>();

        /// <summary>
        /// ノード番号の文言。
        /// </summary>
        public List<string> ServerNodeNoRangeItems { get; private set; } = new List<string>();


        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public SLMPSettingDialogVm()
        {
            // The explicit cast throws InvalidCastException when the selected device is not an
            // HLGController, so this view model can only be built for an HLG device.
            controller = (Model.HLGController)Model.Managers.AppManager.Instance.SelectedDevice;

            // コマンドを設定
            this.WriteSettingCommand = new DelegateCommand(ExecuteWriteSettingCommand);
            // Run and Stop are gated by CanExecuteRunCommand and CanExecuteStopCommand. Their
            // enabled state is only re-read when RaiseCanExecuteChanged is called after a
            // run-status read or a Run/Stop operation.
            this.CloseCommand = new DelegateCommand(ExecuteCloseCommand);
            this.RunCommand = new DelegateCommand(ExecuteRunCommand, CanExecuteRunCommand);
            this.StopCommand = new DelegateCommand(ExecuteStopCommand, CanExecuteStopCommand);
            this.TabClickCommand = new DelegateCommand(ExecuteTabClickCommand, false);

            // 宛先ネットワーク番号
            networkNoRangeItems = new List<string>{  networkNoForConnectionNode.ToString()
                                                   , networkNoMinForOtherThanConnectionNode + "-" + networkNoMaxForOtherThanConnectionNode
                                                  };
            // 接続ノードの場合のノード番号
            nodeNoRangeItemsForConnectionNode = new List<string>{nodeNoForConnectionNode.ToString()};
            // 接続ノード以外を指定した場合のノード番号
            nodeNoRangeItemsForOtherThanConnectionNode = new List<string>{  nodeNoMinForOtherNode + "-" + nodeNoMaxForOtherNode
                                                                          , nodeNoForDesignatedManagementNode.ToString()
                                                                          , nodeNoForCurrentManagementNode.ToString()
                                                                         };

            // 宛先ネットワーク番号
            if (controller.SLMPSettings.DstNetworkNo == networkNoForConnectionNode)
            {
                // networkNoForConnectionNode has no initializer, so it keeps the byte default and
                // its text is entry 0 of the network list. The backing field is written directly
                // so the SelectedDstNetworkNoRange setter, which rewrites the display settings,
                // does not run here. The remembered network and node numbers get the minimum 1, so
                // a later switch to the range entry starts from 1.
                selectedDstNetworkNoRange = this.DstNetworkNoRangeItems[0];
                this.dstNetworkNoValueAssign = networkNoMinForOtherThanConnectionNode;
                // DstNodeNoRangeItems receives the same list object as ServerNodeNoRangeItems may
                // hold, not a copy, so a change to one list's contents would show in both.
                this.DstNodeNoRangeItems = nodeNoRangeItemsForConnectionNode;
                this.dstNodeNoValueAssign = nodeNoMinForOtherNode;
                // This goes through the property setter, which parses the single entry "255" and
                // writes it to SLMPDisplaySettings.DstNodeNo.
                this.SelectedDstNodeNoRange = this.DstNodeNoRangeItems[0];
            }
            else
            {
                // A device network number other than the connection-node value selects the range
                // entry "1-239" and becomes the remembered value, so it survives a switch to the
                // connection node and back.
                selectedDstNetworkNoRange = this.DstNetworkNoRangeItems[1];
                this.dstNetworkNoValueAssign = controller.SLMPSettings.DstNetworkNo;
                this.DstNodeNoRangeItems = nodeNoRangeItemsForOtherThanConnectionNode;
                if (controller.SLMPSettings.DstNodeNo == nodeNoForDesignatedManagementNode)
                {
                    // Node 125 selects entry 1 of the list. The setter parses "125" into
                    // DstNodeNo, and the remembered ordinary node falls back to the minimum 1.
                    this.SelectedDstNodeNoRange = this.DstNodeNoRangeItems[1];
                    this.dstNodeNoValueAssign = nodeNoMinForOtherNode;
                }
                else if (controller.SLMPSettings.DstNodeNo == nodeNoForCurrentManagementNode)
                {
                    this.SelectedDstNodeNoRange = this.DstNodeNoRangeItems[2];
                    this.dstNodeNoValueAssign = nodeNoMinForOtherNode;
                }
                else
                {
                    // Ordinary node number: entry "1-120" is selected. The setter only rewrites
                    // DstNodeNo when it is above 120, and the device value becomes the remembered
                    // node.
                    this.SelectedDstNodeNoRange = this.DstNodeNoRangeItems[0];
                    this.dstNodeNoValueAssign = controller.SLMPSettings.DstNodeNo;
                }
            }
            // Fields were written directly above and raise nothing, so bindings are told here to
            // re-read the selection, the remembered values and the node list.
            OnPropertyChanged(() => SelectedDstNetworkNoRange);
            OnPropertyChanged(() => DstNetworkNoValueAssign);
            OnPropertyChanged(() => DstNodeNoRangeItems);
            OnPropertyChanged(() => DstNodeNoValueAssign);

            // ネットワーク番号
            if (controller.SLMPSettings.ServerNetworkNo == networkNoForConnectionNode)
            {
                // Same initialization as the destination side, applied to the server network and
                // node numbers. It uses the shared network list and the same remembered-value
                // defaults.
                selectedServerNetworkNoRange = this.ServerNetworkNoRangeItems[0];
                this.serverNetworkNoValueAssign = networkNoMinForOtherThanConnectionNode;
                this.ServerNodeNoRangeItems = nodeNoRangeItemsForConnectionNode;
                this.serverNodeNoValueAssign = nodeNoMinForOtherNode;
                this.SelectedServerNodeNoRange = this.ServerNodeNoRangeItems[0];
            }
            else
            {
                selectedServerNetworkNoRange = this.ServerNetworkNoRangeItems[1];
                this.serverNetworkNoValueAssign = controller.SLMPSettings.ServerNetworkNo;
                this.ServerNodeNoRangeItems = nodeNoRangeItemsForOtherThanConnectionNode;
                if (controller.SLMPSettings.ServerNodeNo == nodeNoForDesignatedManagementNode)
                {
                    this.SelectedServerNodeNoRange = this.ServerNodeNoRangeItems[1];
                    this.serverNodeNoValueAssign = nodeNoMinForOtherNode;
                }
                else if (controller.SLMPSettings.ServerNodeNo == nodeNoForCurrentManagementNode)
                {
                    this.SelectedServerNodeNoRange = this.ServerNodeNoRangeItems[2];
                    this.serverNodeNoValueAssign = nodeNoMinForOtherNode;
                }
                else
                {
                    this.SelectedServerNodeNoRange = this.ServerNodeNoRangeItems[0];
                    this.serverNodeNoValueAssign = controller.SLMPSettings.ServerNodeNo;
                }
            }
            // Notifications are raised after the server fields were assigned directly, as for the
            // destination side.
            OnPropertyChanged(() => SelectedServerNetworkNoRange);
            OnPropertyChanged(() => ServerNetworkNoValueAssign);
            OnPropertyChanged(() => ServerNodeNoRangeItems);
            OnPropertyChanged(() => ServerNodeNoValueAssign);


            // endRegisterNo is 0 until this first computation from the current start address and
            // write-data selection.
            UpdateEndRegisterNo();
        }

        /// <summary>
        /// 選択中の設定を書き込みボタンのコマンド。
        /// </summary>
        public DelegateCommand WriteSettingCommand { get; private set; }
        /// <summary>
        /// 閉じるボタンのコマンド。
        /// </summary>
        public DelegateCommand CloseCommand { get; private set; }
        /// <summary>
        /// 実行ボタンのコマンド。
        /// </summary>
        public DelegateCommand RunCommand { get; private set; }

        /// <summary>
        /// 停止ボタンのコマンド。
        /// </summary>
        public DelegateCommand StopCommand { get; private set; }

        /// <summary>
        /// タブボタンのコマンド。
        /// </summary>
        public DelegateCommand TabClickCommand { get; private set; }
        /// <summary>
        /// ダイアログを閉じる動作Action。
        /// </summary>
        public Action CloseDialogWindow { get; set; }
        /// <summary>
        /// メッセージダイアログ表示時の動作 Func。
        /// </summary>
        public Func<string, MessageTypes, MessageBoxResult> ShowMessageDialog { get; set; }
        /// <summary>
        /// 警告ダイアログ表示時の動作 Func。
        /// </summary>
        public Func<string, MessageTypes, MessageBoxResult> ShowWarningDialog { get; set; }
        /// <summary>
        /// スプラッシュ表示時の動作 Func。
        /// </summary>
        public Action<string, Action> ShowSplash { get; set; }
        /// <summary>
        /// スプラッシュを閉じる動作 Func。
        /// </summary>
        public Action CloseSplash { get; set; }
        /// <summary>
        /// スプラッシュの最少表示時間を待つ処理 Func。
        /// </summary>
        public Func<Task> WaitSplash { get; set; }
        /// <summary>
        /// ダイアログ表示時の動作 Func。
        /// </summary>
        public Action<IDialogVm> ShowDialogWindow { get; set; }
        /// <summary>
        /// 変更されている設定の有無。
        /// </summary>
        public bool IsModified
        {
            // Evaluated on every read by the controller. Each setter below raises it after writing
            // a value so that any binding on it re-reads.
            get { return controller.IsSLMPSettingsModified(); }
        }

        /// <summary>
        /// 選択中のタブ。
        /// </summary>
        public Tabs SelectedTab
        {
            get { return selectedTab; }
            set
            {
                // IsDstIpAddressErrorPopupOpen depends on the tab, so it must be re-raised
                // whenever the tab changes, even if the tab value is the same.
                selectedTab = value;

                // エラーポップアップで IsDstIpAddressErrorPopupOpen を再評価する
                OnPropertyChanged(() => IsDstIpAddressErrorPopupOpen);

                // EnumButtonRadioGroupControl の GroupButtonClick を実行するためのトリガー
                OnPropertyChanged(() => SelectedTab);
            }
        }

        /// <summary>
        /// サーバ(Ethernetポート)宛先IPアドレスがエラーかどうか。
        /// </summary>
        public bool IsDstIpAddressError { get { return DstIpAddress == dstIpAddressLessThan; } }

        /// <summary>
        /// サーバ(Ethernetポート)宛先IPアドレスがエラーの時にポップアップに表示するメッセージ。
        /// </summary>
        public string DstIpAddressErrorPopupText
        {
            get { return Resources.ErrorPopupClientCommunicationSettingIPAddress; }
        }

        /// <summary>
        /// サーバ(Ethernetポート)宛先IPアドレスのエラーポップアップを表示するかどうか。
        /// </summary>
        public bool IsDstIpAddressErrorPopupOpen
        {
            // タブ「クライアント通信設定」を選択時のみ表示
            get { return SelectedTab == Tabs.ClientCommunicationSetting ? IsDstIpAddressError : false; }
        }

        /// <summary>
        /// サーバ(Ethernetポート)宛先IPアドレス。
        /// </summary>
        public string DstIpAddress
        {
            get
            {
                return controller.SLMPDisplaySettings.DstIpAddress;
            }
            set
            {
                controller.SLMPDisplaySettings.DstIpAddress = value;
                OnPropertyChanged(() => DstIpAddress);
                OnPropertyChanged(() => IsDstIpAddressError);
                OnPropertyChanged(() => IsDstIpAddressErrorPopupOpen);
                OnPropertyChanged(() => IsModified);
            }
        }

        /// <summary>
        /// サーバ(Ethernetポート)宛先ポートNo。
        /// </summary>
        public ushort DstPortNo
        {
            get
            {
                return controller.SLMPDisplaySettings.DstPortNo;
            }
            set
            {
                // The port number is written straight into the display settings. It has no error
                // check of its own in this view model.
                controller.SLMPDisplaySettings.DstPortNo = value;
                OnPropertyChanged(() => DstPortNo);
                OnPropertyChanged(() => IsModified);
            }
        }

        /// <summary>
        /// サーバ(Ethernetポート)宛先CPU番号。
        /// </summary>
        public SLMPDstProcessorNoTypes DstProcessorNo
        {
            get { return controller.SLMPDisplaySettings.DstProcessorNo; }
            set
            {
                controller.SLMPDisplaySettings.DstProcessorNo = value;
                OnPropertyChanged(() => DstProcessorNo);
                OnPropertyChanged(() => IsModified);
            }
        }

        /// <summary>
        /// サーバ(Ethernetポート)宛先CPU番号の選択肢。
        /// </summary>
        public List<SLMPDstProcessorNoTypes> DstProcessorNoItems
        {
            get
            {
                // A new list is built on every read, always in this order, so the view gets a
                // fresh instance each time it asks.
                return new List<SLMPDstProcessorNoTypes>()
                {
                      SLMPDstProcessorNoTypes.DefaultProcessor
                    , SLMPDstProcessorNoTypes.ControlProcessor
                    , SLMPDstProcessorNoTypes.WaitProcessor
                    , SLMPDstProcessorNoTypes.AProcessor
                    , SLMPDstProcessorNoTypes.BProcessor
                    , SLMPDstProcessorNoTypes.MultiProcessor1
                    , SLMPDstProcessorNoTypes.MultiProcessor2
                    , SLMPDstProcessorNoTypes.MultiProcessor3
                    , SLMPDstProcessorNoTypes.MultiProcessor4
                };
            }
        }

        /// <summary>
        /// ネットワーク番号の文言。
        /// </summary>
        public List<string> DstNetworkNoRangeItems { get { return networkNoRangeItems; } }
        /// <summary>
        /// 選択したネットワーク番号の文言。
        /// </summary>
        public string SelectedDstNetworkNoRange
        {
            get
            {
                return selectedDstNetworkNoRange;
            }
            set
            {
                // Switching to the connection-node entry writes network 0 and node 255 but keeps
                // the remembered values. For example, with network 5 and node 10 remembered,
                // picking the connection node and then "1-239" again restores 5 and 10.
                selectedDstNetworkNoRange = value;
                OnPropertyChanged(() => SelectedDstNetworkNoRange);

                // 接続ノードの場合
                if (value == DstNetworkNoRangeItems[0])
                {
                    // ネットワーク番号
                    DstNetworkNo = networkNoForConnectionNode;
                    // ノード番号
                    DstNodeNoRangeItems = nodeNoRangeItemsForConnectionNode;
                    // DstNodeNoRangeItems is an auto-property whose setter raises nothing, so the
                    // list change is announced explicitly.
                    OnPropertyChanged(() => DstNodeNoRangeItems);
                    // Selecting through the property makes its setter parse "255" into DstNodeNo.
                    SelectedDstNodeNoRange = DstNodeNoRangeItems[0];
                }
                // 接続ノード以外を指定した場合 
                else
                {
                    // ネットワーク番号
                    if (DstNetworkNo != DstNetworkNoValueAssign)
                    {
                        // 一時保管した値をネットワーク番号に代入
                        DstNetworkNo = DstNetworkNoValueAssign;
                    }
                    // ノード番号
                    DstNodeNoRangeItems = nodeNoRangeItemsForOtherThanConnectionNode;
                    // The node list now holds "1-120", "125" and "126"; the node number is then
                    // reset from the remembered value before the matching entry is chosen.
                    OnPropertyChanged(() => DstNodeNoRangeItems);
                    // 一時保管した値をノード番号に代入
                    if (DstNodeNo != DstNodeNoValueAssign)
                    {
                        // After this line DstNodeNo always equals DstNodeNoValueAssign, so the
                        // checks below pick the entry that matches the remembered node.
                        DstNodeNo = DstNodeNoValueAssign;
                    }
                    // 指定管理ノードの場合
                    if(DstNodeNo == nodeNoForDesignatedManagementNode)
                    {
                        // Entry 1 is "125". Its setter writes 125 back into DstNodeNo.
                        SelectedDstNodeNoRange = DstNodeNoRangeItems[1];
                    }
                    // 現用系管理ノードの場合
                    else if (DstNodeNo == nodeNoForCurrentManagementNode)
                    {
                        SelectedDstNodeNoRange = DstNodeNoRangeItems[2];
                    }
                    // 通常のノード番号の場合
                    else
                    {
                        // Entry 0 is "1-120". Its setter leaves DstNodeNo alone because it is
                        // already at most 120 unless the remembered value itself exceeds 120.
                        SelectedDstNodeNoRange = DstNodeNoRangeItems[0];
                    }
                }
            }
        }

        /// <summary>
        /// 一時保存しているサーバ(Ethernetポート)宛先ネットワーク番号
        /// </summary>
        public byte DstNetworkNoValueAssign
        {
            get
            {
                return dstNetworkNoValueAssign;
            }
            set
            {
                // Storing the remembered value also writes it straight into DstNetworkNo,
                // whichever range entry is selected at the time.
                dstNetworkNoValueAssign = value;
                // ネットワーク番号
                DstNetworkNo = value;
                OnPropertyChanged(() => DstNetworkNoValueAssign);
            }
        }
        /// <summary>
        /// サーバ(Ethernetポート)宛先ネットワーク番号
        /// </summary>
        public byte DstNetworkNo
        {
            get
            {
                return controller.SLMPDisplaySettings.DstNetworkNo;
            }
            set
            {
                // The destination network number is stored only in the display settings;
                // IsModified is raised because the comparison with the device values may change.
                controller.SLMPDisplaySettings.DstNetworkNo = value;
                OnPropertyChanged(() => DstNetworkNo);
                OnPropertyChanged(() => IsModified);
            }
        }

        /// <summary>
        /// 選択したサーバ(Ethernetポート)宛先ノード番号の文言
        /// </summary>
        public string SelectedDstNodeNoRange
        {
            get
            {
                return selectedDstNodeNoRange;
            }
            set
            {
                // A fixed entry ("125", "126" or "255") is parsed into the node number. Picking
                // "1-120" only corrects a node above 120. For example, node 125 with remembered
                // node 7 becomes 7, while node 40 stays 40.
                selectedDstNodeNoRange = value;
                OnPropertyChanged(() => SelectedDstNodeNoRange);

                // 指定管理ノード、現用系管理ノード、接続ノードを選択した場合
                if ((value == nodeNoForDesignatedManagementNode.ToString())
                    || (value == nodeNoForCurrentManagementNode.ToString())
                    || (value == nodeNoForConnectionNode.ToString())
                    )
                {
                    // 選択した要素を代入
                    DstNodeNo = byte.Parse(value);
                }
                // 接続ノード以外のノード番号を選択した場合
                else
                {
                    // 120より大きい値が設定されていた場合
                    if (DstNodeNo > nodeNoMaxForOtherNode)
                    {
                        // 一時保管した値を代入
                        DstNodeNo = DstNodeNoValueAssign;
                    }
                }
            }
        }
        /// <summary>
        /// 一時保管したサーバ(Ethernetポート)宛先ノード番号
        /// </summary>
        public byte DstNodeNoValueAssign
        {
            get
            {
                return dstNodeNoValueAssign;
            }
            set
            {
                // Like the network counterpart, the remembered node is pushed into DstNodeNo at
                // once.
                dstNodeNoValueAssign = value;
                // ノード番号
                DstNodeNo = value;
                OnPropertyChanged(() => DstNodeNoValueAssign);
            }
        }
        /// <summary>
        /// サーバ(Ethernetポート)宛先ノード番号
        /// </summary>
        public byte DstNodeNo
        {
            get
            {
                return controller.SLMPDisplaySettings.DstNodeNo;
            }
            set
            {
                // The node number lives only in the display settings; callers above rely on this
                // setter to raise IsModified.
                controller.SLMPDisplaySettings.DstNodeNo = value;
                OnPropertyChanged(() => DstNodeNo);
                OnPropertyChanged(() => IsModified);
            }
        }

        /// <summary>
        /// サーバ(Ethernetポート)ポートNo。
        /// </summary>
        public ushort SrcPortNo
        {
            get
            {
                return controller.SLMPDisplaySettings.SrcPortNo;
            }
            set
            {
                // The server port error also compares against this port, so both port error flags
                // are raised here.
                controller.SLMPDisplaySettings.SrcPortNo = value;
                OnPropertyChanged(() => SrcPortNo);

                OnPropertyChanged(() => IsSrcPortNoError);
                OnPropertyChanged(() => IsServerPortNoError);
                OnPropertyChanged(() => IsModified);
            }
        }

        /// <summary>
        /// サーバ(Ethernetポート)ポートNoがエラーかどうか。
        /// </summary>
        public bool IsSrcPortNoError
        {
            // Three fixed numbers are rejected, and so is a port equal to ServerPortNo. For
            // example, SrcPortNo 5000 with ServerPortNo 5000 makes both this and
            // IsServerPortNoError true.
            get { return SrcPortNo == 2222 || SrcPortNo == 9090 || SrcPortNo == 44818 || SrcPortNo == ServerPortNo; }
        }

        /// <summary>
        /// サーバ(Ethernetポート)ポートNoがエラーの時にポップアップに表示するメッセージ。
        /// </summary>
        public string SrcPortNoErrorPopupText
        {
            get { return Resources.ErrorPopupClientCommunicationSettingSrcPort; }
        }

        /// <summary>
        /// 送信周期。
        /// </summary>
        public ushort WriteCycle
        {
            get
            {
                return controller.SLMPDisplaySettings.WriteCycle;
            }
            set
            {
                // The write cycle is stored in the display settings before its multiple-of-ten
                // check is re-raised.
                controller.SLMPDisplaySettings.WriteCycle = value;
                OnPropertyChanged(() => WriteCycle);

                OnPropertyChanged(() => IsWriteCycleError);
                OnPropertyChanged(() => IsModified);
            }
        }

        /// <summary>
        /// 送信周期がエラーかどうか。
        /// </summary>
        public bool IsWriteCycleError
        {
            // Only multiples of 10 pass: 100 and 0 are accepted, 105 is an error.
            get { return WriteCycle % 10 != 0; }
        }

        /// <summary>
        /// 送信周期がエラーの時にポップアップに表示するメッセージ。
        /// </summary>
        public string WriteCycleErrorPopupText
        {
            get { return Resources.ErrorPopupClientCommunicationSettingWriteCycle; }
        }

        /// <summary>
        /// 自動送信。
        /// </summary>
        public bool IsAutoWrite
        {
            get
            {
                return controller.SLMPDisplaySettings.IsAutoWrite;
            }
            set
            {
                controller.SLMPDisplaySettings.IsAutoWrite = value;
                OnPropertyChanged(() => IsAutoWrite);
                OnPropertyChanged(() => IsModified);
            }
        }

        /// <summary>
        /// デバイスメモリ開始アドレス。
        /// </summary>
        public int StartRegisterNo
        {
            get
            {
                return controller.SLMPDisplaySettings.StartRegisterNo;
            }
            set
            {
                controller.SLMPDisplaySettings.StartRegisterNo = value;
                OnPropertyChanged(() => StartRegisterNo);

                // The end address is recomputed before IsStartRegisterNoError is raised, because
                // that check reads EndRegisterNo.
                UpdateEndRegisterNo();
                OnPropertyChanged(() => IsStartRegisterNoError);
                OnPropertyChanged(() => IsModified);
            }
        }

        /// <summary>
        /// デバイスメモリ開始アドレスの最大値。
        /// </summary>
        public int StartRegisterNoMaximum
        {
            get { return registerMaximum; }
        }

        /// <summary>
        /// デバイスメモリ開始アドレスがエラーかどうか。
        /// </summary>
        public bool IsStartRegisterNoError
        {
            // The limit applies to the computed end address, not the start. For example, start
            // 16777214 with only the measured value checked gives end 16777217, which is past
            // 16777215 and flagged.
            get { return EndRegisterNo > registerMaximum; }
        }

        /// <summary>
        /// デバイスメモリ開始アドレスがエラーの時にポップアップに表示するメッセージ。
        /// </summary>
        public string StartRegisterNoErrorPopupText
        {
            get { return Resources.ErrorPopupClientDataTransmissionSettingStartRegisterNo; }
        }

        /// <summary>
        /// デバイスメモリ終了アドレス。
        /// </summary>
        public int EndRegisterNo
        {
            get { return endRegisterNo; }
            set
            {
                // Public setter, but in this view model the value only comes from
                // UpdateEndRegisterNo.
                endRegisterNo = value;
                OnPropertyChanged(() => EndRegisterNo);
            }
        }

        /// <summary>
        /// 書き込み選択の計測値有無。
        /// </summary>
        public bool IsMeasuredValueChecked
        {
            get { return controller.SLMPDisplaySettings.WriteDataSelection.HasFlag(SLMPWriteDataSelection.MeasuredValue); }
            set
            {
                // Checking sets the MeasuredValue bit and unchecking clears only that bit, leaving
                // the other write-data selections untouched.
                if (value) controller.SLMPDisplaySettings.WriteDataSelection |= SLMPWriteDataSelection.MeasuredValue;
                else controller.SLMPDisplaySettings.WriteDataSelection &= ~SLMPWriteDataSelection.MeasuredValue;
                OnPropertyChanged(() => IsMeasuredValueChecked);

                // Each write-data selection changes the register count, so the end address and its
                // range error are refreshed after every toggle.
                UpdateEndRegisterNo();
                OnPropertyChanged(() => IsStartRegisterNoError);
                OnPropertyChanged(() => IsModified);
            }
        }

        /// <summary>
        /// 書き込み選択の内部状態データ有無。
        /// </summary>
        public bool IsInternalStateChecked
        {
            get { return controller.SLMPDisplaySettings.WriteDataSelection.HasFlag(SLMPWriteDataSelection.InternalStateData); }
            set
            {
                // Same bit set and clear pattern as the measured value, applied to
                // InternalStateData.
                if (value) controller.SLMPDisplaySettings.WriteDataSelection |= SLMPWriteDataSelection.InternalStateData;
                else controller.SLMPDisplaySettings.WriteDataSelection &= ~SLMPWriteDataSelection.InternalStateData;
                OnPropertyChanged(() => IsInternalStateChecked);

                UpdateEndRegisterNo();
                OnPropertyChanged(() => IsStartRegisterNoError);
                OnPropertyChanged(() => IsModified);
            }
        }

        /// <summary>
        /// 書き込み選択の自己診断情報有無。
        /// </summary>
        public bool IsSelfMonitoringDetailDataChecked
        {
            // The self-diagnosis checkbox is backed by the IotFlagDatailData bit, which adds three
            // registers in UpdateEndRegisterNo.
            get { return controller.SLMPDisplaySettings.WriteDataSelection.HasFlag(SLMPWriteDataSelection.IotFlagDatailData); }
            set
            {
                if (value) controller.SLMPDisplaySettings.WriteDataSelection |= SLMPWriteDataSelection.IotFlagDatailData;
                else controller.SLMPDisplaySettings.WriteDataSelection &= ~SLMPWriteDataSelection.IotFlagDatailData;
                OnPropertyChanged(() => IsSelfMonitoringDetailDataChecked);

                UpdateEndRegisterNo();
                OnPropertyChanged(() => IsStartRegisterNoError);
                OnPropertyChanged(() => IsModified);
            }
        }

        /// <summary>
        /// 書き込み選択の受信波形ピーク値有無。
        /// </summary>
        public bool IsRecievedWavePeakValueChecked
        {
            get { return controller.SLMPDisplaySettings.WriteDataSelection.HasFlag(SLMPWriteDataSelection.ReceivedWavePeak); }
            set
            {
                // Toggles the ReceivedWavePeak bit, which adds one register.
                if (value) controller.SLMPDisplaySettings.WriteDataSelection |= SLMPWriteDataSelection.ReceivedWavePeak;
                else controller.SLMPDisplaySettings.WriteDataSelection &= ~SLMPWriteDataSelection.ReceivedWavePeak;
                OnPropertyChanged(() => IsRecievedWavePeakValueChecked);

                UpdateEndRegisterNo();
                OnPropertyChanged(() => IsStartRegisterNoError);
                OnPropertyChanged(() => IsModified);
            }
        }

        /// <summary>
        /// 書き込み選択の現在Bank No有無。
        /// </summary>
        public bool IsCurrentBankNoChecked
        {
            get { return controller.SLMPDisplaySettings.WriteDataSelection.HasFlag(SLMPWriteDataSelection.CurrentBankNo); }
            set
            {
                // Toggles CurrentBankNo, which adds one register and does not count toward the
                // extra length register.
                if (value) controller.SLMPDisplaySettings.WriteDataSelection |= SLMPWriteDataSelection.CurrentBankNo;
                else controller.SLMPDisplaySettings.WriteDataSelection &= ~SLMPWriteDataSelection.CurrentBankNo;
                OnPropertyChanged(() => IsCurrentBankNoChecked);

                UpdateEndRegisterNo();
                OnPropertyChanged(() => IsStartRegisterNoError);
                OnPropertyChanged(() => IsModified);
            }
        }

        /// <summary>
        /// 書き込み選択のラベルデータ有無。
        /// </summary>
        public bool IsLabelDataChecked
        {
            get { return controller.SLMPDisplaySettings.WriteDataSelection.HasFlag(SLMPWriteDataSelection.LabelData); }
            set
            {
                // Toggles LabelData. Its register count depends on
                // controller.SLMPSettings.LabelValidDataLength.
                if (value) controller.SLMPDisplaySettings.WriteDataSelection |= SLMPWriteDataSelection.LabelData;
                else controller.SLMPDisplaySettings.WriteDataSelection &= ~SLMPWriteDataSelection.LabelData;
                OnPropertyChanged(() => IsLabelDataChecked);

                UpdateEndRegisterNo();
                OnPropertyChanged(() => IsStartRegisterNoError);
                OnPropertyChanged(() => IsModified);
            }
        }

        /// <summary>
        /// クライアント(Ethernetポート)接続先ポートNo。
        /// </summary>
        public ushort ServerPortNo
        {
            get
            {
                return controller.SLMPDisplaySettings.ServerPortNo;
            }
            set
            {
                // Raises both port errors because each one compares against the other port.
                controller.SLMPDisplaySettings.ServerPortNo = value;

                OnPropertyChanged(() => ServerPortNo);
                OnPropertyChanged(() => IsServerPortNoError);
                OnPropertyChanged(() => IsSrcPortNoError);
                OnPropertyChanged(() => IsModified);
            }
        }

        /// <summary>
        /// クライアント(Ethernetポート)接続先ポートNoがエラーかどうか。
        /// </summary>
        public bool IsServerPortNoError
        {
            // Mirrors IsSrcPortNoError: the same three fixed numbers, plus equality with
            // SrcPortNo.
            get { return ServerPortNo == 2222 || ServerPortNo == 9090 || ServerPortNo == 44818 || ServerPortNo == SrcPortNo; }
        }

        /// <summary>
        /// クライアント(Ethernetポート)接続先ポートNoがエラーの時にポップアップに表示するメッセージ。
        /// </summary>
        public string ServerPortNoErrorPopupText
        {
            get { return Resources.ErrorPopupClientCommunicationSettingServerPort; }
        }

        /// <summary>
        /// サーバ(Ethernetポート)宛先ネットワーク番号の文言。
        /// </summary>
        public List<string> ServerNetworkNoRangeItems { get { return networkNoRangeItems; } }

        /// <summary>
        /// サーバ(Ethernetポート)宛先ネットワーク番号の文言。
        /// </summary>
        public string SelectedServerNetworkNoRange
        {
            get
            {
                return selectedServerNetworkNoRange;
            }
            set
            {
                // Server-side twin of SelectedDstNetworkNoRange. It shares the same network list,
                // so both combos offer identical entries.
                selectedServerNetworkNoRange = value;
                OnPropertyChanged(() => SelectedServerNetworkNoRange);

                // 接続ノードの場合
                if (value == ServerNetworkNoRangeItems[0])
                {
                    // ネットワーク番号
                    ServerNetworkNo = networkNoForConnectionNode;
                    // ノード番号
                    ServerNodeNoRangeItems = nodeNoRangeItemsForConnectionNode;
                    OnPropertyChanged(() => ServerNodeNoRangeItems);
                    // Selecting through the property makes its setter write 255 into ServerNodeNo.
                    SelectedServerNodeNoRange = ServerNodeNoRangeItems[0];
                }
                // 接続ノード以外を指定した場合 
                else
                {
                    // ネットワーク番号
                    if (ServerNetworkNo != ServerNetworkNoValueAssign)
                    {
                        // 一時保管した値をネットワーク番号に代入
                        ServerNetworkNo = ServerNetworkNoValueAssign;
                    }
                    // ノード番号
                    ServerNodeNoRangeItems = nodeNoRangeItemsForOtherThanConnectionNode;
                    OnPropertyChanged(() => ServerNodeNoRangeItems);
                    // 一時保管した値をノード番号に代入
                    if (ServerNodeNo != ServerNodeNoValueAssign)
                    {
                        // After this line ServerNodeNo equals the remembered server node, and the
                        // entry is chosen from it below.
                        ServerNodeNo = ServerNodeNoValueAssign;
                    }
                    // 指定管理ノードの場合
                    if(ServerNodeNo == nodeNoForDesignatedManagementNode)
                    {
                        SelectedServerNodeNoRange = ServerNodeNoRangeItems[1];
                    }
                    // 現用系管理ノードの場合
                    else if (ServerNodeNo == nodeNoForCurrentManagementNode)
                    {
                        SelectedServerNodeNoRange = ServerNodeNoRangeItems[2];
                    }
                    // 通常のノード番号の場合
                    else
                    {
                        SelectedServerNodeNoRange = ServerNodeNoRangeItems[0];
                    }
                }
            }
        }

        /// <summary>
        /// 一時保管したサーバ(Ethernetポート)宛先ネットワーク番号
        /// </summary>
        public byte ServerNetworkNoValueAssign
        {
            get
            {
                return serverNetworkNoValueAssign;
            }
            set
            {
                // The remembered server network is also written straight into ServerNetworkNo.
                serverNetworkNoValueAssign = value;
                // ネットワーク番号
                ServerNetworkNo = value;
                OnPropertyChanged(() => ServerNetworkNoValueAssign);
            }
        }
        /// <summary>
        /// サーバ(Ethernetポート)宛先ネットワーク番号
        /// </summary>
        public byte ServerNetworkNo
        {
            get
            {
                return controller.SLMPDisplaySettings.ServerNetworkNo;
            }
            set
            {
                // The server network number is stored only in the display settings.
                controller.SLMPDisplaySettings.ServerNetworkNo = value;
                OnPropertyChanged(() => ServerNetworkNo);
                OnPropertyChanged(() => IsModified);
            }
        }

        /// <summary>
        /// 選択したサーバ(Ethernetポート)宛先ノード番号の文言
        /// </summary>
        public string SelectedServerNodeNoRange
        {
            get
            {
                return selectedServerNodeNoRange;
            }
            set
            {
                // Same rule as SelectedDstNodeNoRange: fixed entries are parsed into the node
                // number, and "1-120" only restores the remembered node when the current one is
                // above 120.
                selectedServerNodeNoRange = value;
                OnPropertyChanged(() => SelectedServerNodeNoRange);

                // 指定管理ノード、現用系管理ノード、接続ノードを選択した場合
                if ((value == nodeNoForDesignatedManagementNode.ToString())
                    || (value == nodeNoForCurrentManagementNode.ToString())
                    || (value == nodeNoForConnectionNode.ToString())
                    )
                {
                    // 選択した要素を代入
                    ServerNodeNo = byte.Parse(value);
                }
                // 接続ノード以外のノード番号を選択した場合
                else
                {
                    // 120より大きい値が設定されていた場合
                    if (ServerNodeNo > nodeNoMaxForOtherNode)
                    {
                        // 一時保管した値を代入
                        ServerNodeNo = ServerNodeNoValueAssign;
                    }
                }
            }
        }
        /// <summary>
        /// 一時保管したサーバ(Ethernetポート)宛先ノード番号
        /// </summary>
        public byte ServerNodeNoValueAssign
        {
            get
            {
                return serverNodeNoValueAssign;
            }
            set
            {
                // The remembered server node is also written into ServerNodeNo immediately.
                serverNodeNoValueAssign = value;
                // ノード番号
                ServerNodeNo = value;
                OnPropertyChanged(() => ServerNodeNoValueAssign);
            }
        }

        /// <summary>
        /// SLMP要求実行状態の表示文言。
        /// </summary>
        public string SLMPDemandRunStatusLabel
        {
            // The label comes from the display-name attribute of the controller's current run
            // status, so it changes only after a status read raises this property.
            get { return EnumDisplayNameBaseAttribute.GetLabel(controller.SLMPDemandRunStatus); }
        }

        /// <summary>
        /// クライアント通信設定が変更可能かどうか。
        /// <para>自動送信動作中、または、手動送信動作中の場合は変更不可。</para>
        /// </summary>
        public bool CanClientCommunicationSettingsChanged
        {
            // Settings are locked while the status is InAction or AutoWriteInAction, and editable
            // in any other status such as NonWorking.
            get { return controller.SLMPDemandRunStatus == SLMPDemandRunStatus.InAction || controller.SLMPDemandRunStatus == SLMPDemandRunStatus.AutoWriteInAction ? false : true; }
        }

        /// <summary>
        /// クライアント(Ethernetポート)接続先ノード番号。
        /// </summary>
        public byte ServerNodeNo
        {
            get
            {
                return controller.SLMPDisplaySettings.ServerNodeNo;
            }
            set
            {
                // Stored only in the display settings; callers rely on this setter to raise
                // IsModified.
                controller.SLMPDisplaySettings.ServerNodeNo = value;
                OnPropertyChanged(() => ServerNodeNo);
                OnPropertyChanged(() => IsModified);
            }
        }

        /// <summary>
        /// ダイアログを開いた時に実行するメソッド。
        /// </summary>
        public void EnterDialog()
        {
            // The tab is reset on each opening. The handler is removed before being added so that
            // a repeated EnterDialog does not register it twice.
            SelectedTab = Tabs.ClientCommunicationSetting;
            //編集中断の場合もあるので、一旦、ポーリング時の処理を解除
            PollingManager.Instance.EventSlow -= PollingEventSlowHandler;
            // ポーリング時の処理を登録
            PollingManager.Instance.EventSlow += PollingEventSlowHandler;
        }

        /// <summary>
        /// ダイアログを閉じた時に実行するメソッド。
        /// </summary>
        public void ExitDialog()
        {
            // ポーリング時の処理を解除
            PollingManager.Instance.EventSlow -= PollingEventSlowHandler;
        }

        /// <summary>
        /// ダイアログ表示中に異なる機器が選択された時に実行するメソッド。
        /// </summary>
        public void SelectedDeviceChanged()
        {
            // 有り得ない
            ConetLog.Print(LogLevels.Error, LogTypes.ViewModel, "本ダイアログ表示中に選択デバイスは変更されない。");
        }

        /// <summary>
        /// 書込みボタンを押した時に呼び出されるメソッド。
        /// </summary>
        private void ExecuteWriteSettingCommand()
        {
            // ポーリングでエラーになった場合の処理定義フラグを落とす
            canPollingErrorCloseSLMPDialog = false;

            // Once the polling error message has been shown, the dialog is closing, so the command
            // does nothing.
            if (isGettingErrorPolling)
            {
                return;
            }
            // 設定エラーチェック
            List<string> errors = new List<string>();
            // The IP address, source port and write cycle are only validated while client settings
            // are editable. The start register and server port below are checked in every status.
            if (CanClientCommunicationSettingsChanged)
            {
                if (IsDstIpAddressError)
                {
                    errors.Add(Resources.MsgSLMPDstIPAddressWriteError);
                }
                // サーバ(Ethernetポート)ポートNoエラー時
                if (IsSrcPortNoError)
                {
                    errors.Add(Resources.MsgSLMPWriteSrcPortError);
                    // ポップアップの上にキャッシュが表示されるので、ポップアップを再描画するために実行
                    OnPropertyChanged(() => IsSrcPortNoError);
                }
                if (IsWriteCycleError)
                {
                    errors.Add(Resources.MsgSLMPWriteCycleWriteError);
                    // ポップアップの上にキャッシュが表示されるので、ポップアップを再描画するために実行
                    OnPropertyChanged(() => IsWriteCycleError);
                }
            }
            
            // The end address uses controller.SLMPSettings.LabelValidDataLength, which this view
            // model never sets, so it is refreshed right before the range check.
            UpdateEndRegisterNo();
            if (IsStartRegisterNoError)
            {
                errors.Add(Resources.MsgSLMPStartRegisterNoWriteError);
                // ポップアップの上にキャッシュが表示されるので、ポップアップを再描画するために実行
                OnPropertyChanged(() => IsStartRegisterNoError);
            }
            // クライアント(Ethernetポート)接続先ポートNoエラー時
            if (IsServerPortNoError)
            {
                // The server port is validated even while client settings are locked.
                errors.Add(Resources.MsgSLMPWriteServerPortError);
                // ポップアップの上にキャッシュが表示されるので、ポップアップを再描画するために実行
                OnPropertyChanged(() => IsServerPortNoError);
            }

            // エラーがあったらエラーメッセージを表示して終了
            if(errors.Count > 0)
            {
                // Messages are joined with a blank line between them. For example, two errors A
                // and B give "A\r\n\r\nB".
                StringBuilder message = new StringBuilder();
                foreach(var e in errors)
                {
                    if(message.Length != 0)
                    {
                        message.Append(newLine);
                        message.Append(newLine);
                    }
                    message.Append(e);
                }
                // The answer of an error message is discarded. Re-enabling the flag lets polling
                // failures close the dialog again.
                var _ = ShowMessageDialog(message.ToString(), MessageTypes.Error);
                // ポーリングでエラーになった場合の処理定義フラグを再度立てる
                canPollingErrorCloseSLMPDialog = true;
                return;
            }

            // 確認ダイアログ
            if (ShowMessageDialog(Resources.MsgWriteSLMPSetting, MessageTypes.Confirm) != MessageBoxResult.Yes)
            {
                // ポーリングでエラーになった場合の処理定義フラグを再度立てる
                canPollingErrorCloseSLMPDialog = true;
                // Any answer other than Yes cancels the write and restores the polling-error flag,
                // leaving the dialog open.
                return;
            }
            // スプラッシュ表示して非同期で書込み。
            SendDeviceAsync();
        }

        /// <summary>
        /// デバイスへ書き込む。
        /// </summary>
        private async void SendDeviceAsync()
        {
            //書込みロック
            if (AppSettings.Instance.IsWriteLock)
            {
                // Under write lock nothing is sent and no splash is shown. The dialog stays open
                // with the polling-error flag restored.
                ShowMessageDialog(Resources.MsgWriteLock, MessageTypes.Error);
                // ポーリングでエラーになった場合の処理定義フラグを再度立てる
                canPollingErrorCloseSLMPDialog = true;
                return;
            }

            //計測値取得停止
            //HLGの内部処理を変更するとポーリングを内部抑止する仕組みも再実装が必要、
            //機能同等確保のため、安全側に強調したポーリング停止を使用する。
            ShowSplash(Resources.MsgWritingSetting, null);
            // The device I/O runs off the UI thread. Its bool result says whether every step
            // succeeded.
            var task = Task.Run(() =>
            {
                PollingManager.Instance.IsEnabled = false;
                // Steps run in order: polling must stop, then the settings are written, then
                // communication restarts. The first failure returns false and skips the rest.
                if (!controller.WaitUntilStopPollingManager())
                {
                    return false;
                }
                // 設定送信
                if (!controller.WriteSLMPSettings(CanClientCommunicationSettingsChanged))
                {
                    return false;
                }
                // 通信の再起動
                if (!controller.Restart())
                {
                    return false;
                }

                return true;
            });
            // Awaiting WaitSplash together with the write keeps the splash up for at least its
            // minimum time, even when the write finishes quickly.
            await Task.WhenAll(task, WaitSplash());

            //計測値取得再開
            PollingManager.Instance.IsEnabled = true;
            // Polling is re-enabled before the result is checked, so it resumes on both failure
            // and success.
            if (!task.Result)
            {
                CloseSplash();
                ShowMessageDialog(Resources.MsgComErrorWriteSetting, MessageTypes.Error);
                // ポーリングでエラーになった場合の処理定義フラグを再度立てる
                canPollingErrorCloseSLMPDialog = true;
                return;
            }
            // After a successful write the controller's modified state may have changed, so
            // bindings re-read IsModified before the dialog closes.
            OnPropertyChanged(() => IsModified);

            // On success the splash closes and the dialog closes through CloseCommand. The
            // polling-error flag stays false because the dialog is going away.
            CloseSplash();

            // ダイアログを閉じる
            CloseCommand.Execute(null);
        }

        /// <summary>
        /// ダイアログを閉じる時に呼び出されるメソッド。
        /// </summary>
        private void ExecuteCloseCommand()
        {
            // ダイアログを閉じる。
            CloseDialogWindow();
        }

        /// <summary>
        /// 実行ボタンを押した時に呼び出されるメソッド。
        /// </summary>
        private async void ExecuteRunCommand()
        {
            // ポーリングでエラーになった場合の処理定義フラグを落とす
            canPollingErrorCloseSLMPDialog = false;

            // As in the write command, nothing runs once the polling error message has been shown.
            if (isGettingErrorPolling)
            {
                return;
            }

            // 確認ダイアログ
            if (ShowMessageDialog(Resources.MsgStartRemoteRun, MessageTypes.Confirm) != MessageBoxResult.Yes)
            {
                // ポーリングでエラーになった場合の処理定義フラグを再度立てる
                canPollingErrorCloseSLMPDialog = true;
                return;
            }

            // スプラッシュ表示開始
            ShowSplash(Resources.MsgStartingRemoteRun, null);
            // Polling is disabled on the UI thread before the background task waits for it to
            // stop.
            PollingManager.Instance.IsEnabled = false;

            var writeTask = Task.Run(() =>
            {
                if (!controller.WaitUntilStopPollingManager())
                {
                    return false;
                }
                // The RUN request is sent only after polling has stopped. Either failure yields
                // false.
                return controller.WriteSLMPDemandRequest(SLMPDemandRunRequestStatus.RequestingRUN);
            });
            // The splash minimum time is waited for alongside the request.
            await Task.WhenAll(writeTask, WaitSplash());
            if (!writeTask.Result)
            {
                CloseSplash();
                ShowMessageDialog(Resources.MsgSLMPFailedStartingRemoteRun, MessageTypes.Error);
                // ポーリングでエラーになった場合の処理定義フラグを再度立てる
                canPollingErrorCloseSLMPDialog = true;
            }
            else
            {
                // After a successful request, the new run status is read back in the background.
                // Its notifications reach the UI through the dispatcher.
                var updateTask = Task.Run(() =>
               {
                   return UpdateSendDataStatus();
               });
               // WaitSplash is awaited a second time with the status read, so this phase also
               // lasts at least the splash minimum.
               await Task.WhenAll(updateTask, WaitSplash());
                CloseSplash();
                // A failed status read reports the same start failure message as a failed request.
                if (!updateTask.Result)
                {
                    ShowMessageDialog(Resources.MsgSLMPFailedStartingRemoteRun, MessageTypes.Error);
                }
            }
            // ポーリングでエラーになった場合の処理定義フラグを再度立てる
            canPollingErrorCloseSLMPDialog = true;
            // スプラッシュ表示終了
            RunCommand.RaiseCanExecuteChanged();
            // Run and Stop availability are re-evaluated after either outcome, then polling
            // resumes.
            StopCommand.RaiseCanExecuteChanged();
            PollingManager.Instance.IsEnabled = true;
        }

        /// <summary>
        /// 停止ボタンを押した時に呼び出されるメソッド。
        /// </summary>
        private async void ExecuteStopCommand()
        {
            // ポーリングでエラーになった場合の処理定義フラグを落とす
            canPollingErrorCloseSLMPDialog = false;

            // Stop follows the same guarded sequence as Run, sending RequestingSTOP instead.
            if (isGettingErrorPolling)
            {
                return;
            }
            // 確認ダイアログ
            if (ShowMessageDialog(Resources.MsgStartRemoteStop, MessageTypes.Confirm) != MessageBoxResult.Yes)
            {
                // ポーリングでエラーになった場合の処理定義フラグを再度立てる
                canPollingErrorCloseSLMPDialog = true;
                return;
            }

            // スプラッシュ表示開始
            ShowSplash(Resources.MsgStoppingRemoteRun, null);
            // Polling is paused before the background wait, as in Run.
            PollingManager.Instance.IsEnabled = false;

            var writeTask = Task.Run(() =>
            {
                if (!controller.WaitUntilStopPollingManager())
                {
                    return false;
                }
                // The STOP request is sent only after polling has actually stopped.
                return controller.WriteSLMPDemandRequest(SLMPDemandRunRequestStatus.RequestingSTOP);
            });
            await Task.WhenAll(writeTask, WaitSplash());
            if (!writeTask.Result)
            {
                CloseSplash();
                ShowMessageDialog(Resources.MsgSLMPFailedStartingRemoteStop, MessageTypes.Error);
                // ポーリングでエラーになった場合の処理定義フラグを再度立てる
                canPollingErrorCloseSLMPDialog = true;
            }
            else
            {
                // On success the run status is read back so the label and button states reflect
                // the stop.
                var updateTask = Task.Run(() =>
                {
                    return UpdateSendDataStatus();
                });
                await Task.WhenAll(updateTask, WaitSplash());

                // The splash closes before any failure message, so the message is not hidden
                // behind it.
                CloseSplash();
                if (!updateTask.Result)
                {
                    ShowMessageDialog(Resources.MsgSLMPFailedStartingRemoteStop, MessageTypes.Error);
                }
            }
            // ポーリングでエラーになった場合の処理定義フラグを再度立てる
            canPollingErrorCloseSLMPDialog = true;
            // スプラッシュ表示終了
            RunCommand.RaiseCanExecuteChanged();
            StopCommand.RaiseCanExecuteChanged();
            // Polling resumes on both outcomes, after the command states are refreshed.
            PollingManager.Instance.IsEnabled = true;
        }

        /// <summary>
        /// 実行ボタンが押せるかどうか。
        /// </summary>
        /// <returns></returns>
        private bool CanExecuteRunCommand()
        {
            // Run is allowed only from NonWorking. In AutoWriteInAction neither Run nor Stop is
            // enabled.
            return controller.SLMPDemandRunStatus == SLMPDemandRunStatus.NonWorking;
        }

        /// <summary>
        /// 停止ボタンが押せるかどうか。
        /// </summary>
        /// <returns></returns>
        private bool CanExecuteStopCommand()
        {
            // Stop is allowed only while the status is InAction.
            return controller.SLMPDemandRunStatus == SLMPDemandRunStatus.InAction;
        }



        /// <summary>
        /// ポーリングイベント発生時のハンドラ。
        /// </summary>
        /// <remarks>
        /// 公開できない固有情報なので、SLMPダイアログ専用とする。
        /// </remarks>
        /// <param name="sender">イベント発生元オブジェクト。</param>
        /// <param name="arg">イベント情報。</param>
        private void PollingEventSlowHandler(object sender, PollingEventArgs arg)
        {
            // Only running polling cycles read the status. A failed read closes the dialog only
            // while no user operation has cleared canPollingErrorCloseSLMPDialog.
            if (arg.Running)
            {
                // ポーリングで情報取得
                if (!UpdateSendDataStatus())
                {
                    // アプリケーションの UI スレッドで実行
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // ポーリングでエラーになった場合の処理定義フラグの判定
                        if (canPollingErrorCloseSLMPDialog)
                        {
                            // ポーリングエラー時にメッセージ表示を実施済みの場合以降の処理は実施しない
                            isGettingErrorPolling = true;
                            // エラーメッセージを表示してダイアログを閉じる
                            ShowMessageDialog(Resources.MsgHLGSLMPDialogError, MessageTypes.Error);
                            // isGettingErrorPolling is never cleared, so the commands stay inert
                            // until the dialog closes here after the message.
                            CloseCommand.Execute(null);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// 現在のSLMP要求状態取得結果を更新する。
        /// </summary>
        /// <returns>通信エラーした場合は false。</returns>
        private bool UpdateSendDataStatus()
        {
            // Returns false when the device read fails, in which case nothing is notified.
            var ret = false;

            if (controller.ReadSLMPDemandStates())
            {
                // Callers run this from Task.Run or the polling event, so the notifications and
                // CanExecute refreshes are marshalled onto the UI thread with Dispatcher.Invoke.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    OnPropertyChanged(() => CanClientCommunicationSettingsChanged);
                    OnPropertyChanged(() => SLMPDemandRunStatusLabel);
                    RunCommand.RaiseCanExecuteChanged();
                    StopCommand.RaiseCanExecuteChanged();
                });
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// デバイスメモリ終了アドレスを更新する。
        /// </summary>
        private void UpdateEndRegisterNo()
        {
            // Counts the registers the selected write data needs. offset is that count, and the
            // end address is the start plus offset minus one.
            int offset = 0;
            bool existLabelValidDataLength = false;
            //[計測値 IsMeasuredValueChecked]
            if (IsMeasuredValueChecked)
            {
                // The measured value takes two registers plus one for its state data.
                offset += 2; //計測値
                offset += 1; //状態データ
                existLabelValidDataLength = true;
            }
            //[受信波形ピーク値 IsRecievedWavePeakValueChecked]
            if (IsRecievedWavePeakValueChecked)
            {
                offset += 1;
                existLabelValidDataLength = true;
            }
            //[内部状態データ IsInternalStateChecked]
            if (IsInternalStateChecked)
            {
                offset += 1;
                existLabelValidDataLength = true;
            }
            //[自己診断情報 IsSelfMonitoringDetailDataChecked]
            if (IsSelfMonitoringDetailDataChecked)
            {
                // Self-diagnosis data takes three registers.
                offset += 3;
                existLabelValidDataLength = true;
            }
            //上記データのいずれかがある場合は1レジスタ追加
            if (existLabelValidDataLength)
            {
                // If any of the four data kinds above is selected, one more register is added. For
                // example, measured value and wave peak give 3 + 1 + 1 = 5.
                offset += 1;
            }
            //[現在BankNo IsCurrentBankNoChecked]
            if (IsCurrentBankNoChecked)
            {
                offset += 1;
            }
            //[ラベルデータ IsLabelDataChecked]
            if (IsLabelDataChecked)
            {
                // Label text packs two characters per register, rounded up: length 5 gives (4 / 2)
                // + 1 = 3, length 4 gives (3 / 2) + 1 = 2. A length of 0 adds nothing.
                if (controller.SLMPSettings.LabelValidDataLength > 0)
                {
                    //2文字で1レジスタ、切り上げ
                    offset += ((controller.SLMPSettings.LabelValidDataLength - 1) / 2) + 1;
                }
            }
            
            // With nothing selected the offset is 0 and the end equals the start. For example,
            // start 100 with offset 5 gives end 104.
            EndRegisterNo = StartRegisterNo;
            if (offset > 0)
            {
                EndRegisterNo += (offset - 1);
            }
            
        }

        /// <summary>
        /// タブボタンを押した時に呼び出されるメソッド。
        /// </summary>
        private void ExecuteTabClickCommand()
        {
            // Writing the current tab back through the setter re-raises SelectedTab and the popup
            // state.
            var tab = SelectedTab;
            SelectedTab = tab;
        }

        /// <summary>
        /// ダイアログタブ。
        /// </summary>
        public enum Tabs
        {
            /// <summary>
            /// First member, so it is also the default value of selectedTab before EnterDialog
            /// selects it.
            /// </summary>
            ClientCommunicationSetting,
            ClientDataTransmissionSetting,
            SendData,
            ServerCommunicationSetting,
        }
    }
}
