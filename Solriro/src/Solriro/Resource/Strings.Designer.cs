namespace Solriro.Resource {
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションを指定して
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Solriro.Resource.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての resource lookup に対し現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Bank1 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumBankNumbersBank1 {
            get {
                return ResourceManager.GetString("EnumBankNumbersBank1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Bank2 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumBankNumbersBank2 {
            get {
                return ResourceManager.GetString("EnumBankNumbersBank2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Bank3 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumBankNumbersBank3 {
            get {
                return ResourceManager.GetString("EnumBankNumbersBank3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Bank4 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumBankNumbersBank4 {
            get {
                return ResourceManager.GetString("EnumBankNumbersBank4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   115200 bps に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumBaudratesBr115200bps {
            get {
                return ResourceManager.GetString("EnumBaudratesBr115200bps", resourceCulture);
            }
        }
        
        /// <summary>
        ///   1200 bps に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumBaudratesBr1200bps {
            get {
                return ResourceManager.GetString("EnumBaudratesBr1200bps", resourceCulture);
            }
        }
        
        /// <summary>
        ///   19200 bps に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumBaudratesBr19200bps {
            get {
                return ResourceManager.GetString("EnumBaudratesBr19200bps", resourceCulture);
            }
        }
        
        /// <summary>
        ///   230400 bps に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumBaudratesBr230400bps {
            get {
                return ResourceManager.GetString("EnumBaudratesBr230400bps", resourceCulture);
            }
        }
        
        /// <summary>
        ///   2400 bps に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumBaudratesBr2400bps {
            get {
                return ResourceManager.GetString("EnumBaudratesBr2400bps", resourceCulture);
            }
        }
        
        /// <summary>
        ///   38400 bps に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumBaudratesBr38400bps {
            get {
                return ResourceManager.GetString("EnumBaudratesBr38400bps", resourceCulture);
            }
        }
        
        /// <summary>
        ///   460800 bps に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumBaudratesBr460800bps {
            get {
                return ResourceManager.GetString("EnumBaudratesBr460800bps", resourceCulture);
            }
        }
        
        /// <summary>
        ///   4800 bps に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumBaudratesBr4800bps {
            get {
                return ResourceManager.GetString("EnumBaudratesBr4800bps", resourceCulture);
            }
        }
        
        /// <summary>
        ///   57600 bps に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumBaudratesBr57600bps {
            get {
                return ResourceManager.GetString("EnumBaudratesBr57600bps", resourceCulture);
            }
        }
        
        /// <summary>
        ///   921600 bps に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumBaudratesBr921600bps {
            get {
                return ResourceManager.GetString("EnumBaudratesBr921600bps", resourceCulture);
            }
        }
        
        /// <summary>
        ///   9600 bps に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumBaudratesBr9600bps {
            get {
                return ResourceManager.GetString("EnumBaudratesBr9600bps", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Connected に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumConnectionStatusTypesConnected {
            get {
                return ResourceManager.GetString("EnumConnectionStatusTypesConnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Connecting に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumConnectionStatusTypesConnecting {
            get {
                return ResourceManager.GetString("EnumConnectionStatusTypesConnecting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Not Connected に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumConnectionStatusTypesDisconnected {
            get {
                return ResourceManager.GetString("EnumConnectionStatusTypesDisconnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Disconnecting に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumConnectionStatusTypesDisconnecting {
            get {
                return ResourceManager.GetString("EnumConnectionStatusTypesDisconnecting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   --- に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumConnectionStatusTypesUnsupported {
            get {
                return ResourceManager.GetString("EnumConnectionStatusTypesUnsupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   CC-Link IE Field に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumConnectionTypesCCLinkIEField {
            get {
                return ResourceManager.GetString("EnumConnectionTypesCCLinkIEField", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cloud に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumConnectionTypesCloud {
            get {
                return ResourceManager.GetString("EnumConnectionTypesCloud", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Expantion に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumConnectionTypesExpantion {
            get {
                return ResourceManager.GetString("EnumConnectionTypesExpantion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IO-LINK に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumConnectionTypesIoLink {
            get {
                return ResourceManager.GetString("EnumConnectionTypesIoLink", resourceCulture);
            }
        }
        
        /// <summary>
        ///   TCP/IP（IPv4） に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumConnectionTypesIPv4 {
            get {
                return ResourceManager.GetString("EnumConnectionTypesIPv4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   TCP/IP（IPv6） に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumConnectionTypesIPv6 {
            get {
                return ResourceManager.GetString("EnumConnectionTypesIPv6", resourceCulture);
            }
        }
        
        /// <summary>
        ///   三菱Ether に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumConnectionTypesMitsubishiEther {
            get {
                return ResourceManager.GetString("EnumConnectionTypesMitsubishiEther", resourceCulture);
            }
        }
        
        /// <summary>
        ///   三菱USB に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumConnectionTypesMitsubishiUsb {
            get {
                return ResourceManager.GetString("EnumConnectionTypesMitsubishiUsb", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Mock に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumConnectionTypesMock {
            get {
                return ResourceManager.GetString("EnumConnectionTypesMock", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Other に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumConnectionTypesOther {
            get {
                return ResourceManager.GetString("EnumConnectionTypesOther", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Profinet に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumConnectionTypesProfinet {
            get {
                return ResourceManager.GetString("EnumConnectionTypesProfinet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   RS-232c に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumConnectionTypesRs232c {
            get {
                return ResourceManager.GetString("EnumConnectionTypesRs232c", resourceCulture);
            }
        }
        
        /// <summary>
        ///   RS-485 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumConnectionTypesRs485 {
            get {
                return ResourceManager.GetString("EnumConnectionTypesRs485", resourceCulture);
            }
        }
        
        /// <summary>
        ///   USB に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumConnectionTypesUsb {
            get {
                return ResourceManager.GetString("EnumConnectionTypesUsb", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Data bit 7 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumDataBitsBit7 {
            get {
                return ResourceManager.GetString("EnumDataBitsBit7", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Data bit 8 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumDataBitsBit8 {
            get {
                return ResourceManager.GetString("EnumDataBitsBit8", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Bank1 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumDeviceStatusOperationTypesInitializing {
            get {
                return ResourceManager.GetString("EnumDeviceStatusOperationTypesInitializing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   動作中 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumDeviceStatusOperationTypesRuning {
            get {
                return ResourceManager.GetString("EnumDeviceStatusOperationTypesRuning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   停止中 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumDeviceStatusOperationTypesStopped {
            get {
                return ResourceManager.GetString("EnumDeviceStatusOperationTypesStopped", resourceCulture);
            }
        }
        
        /// <summary>
        ///   テスト中 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumDeviceStatusOperationTypesTest {
            get {
                return ResourceManager.GetString("EnumDeviceStatusOperationTypesTest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   --- に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumDeviceStatusOperationTypesUnsupported {
            get {
                return ResourceManager.GetString("EnumDeviceStatusOperationTypesUnsupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   even に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumParityBitsEven {
            get {
                return ResourceManager.GetString("EnumParityBitsEven", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Invalid に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumParityBitsInvalid {
            get {
                return ResourceManager.GetString("EnumParityBitsInvalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   odd に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumParityBitsOdd {
            get {
                return ResourceManager.GetString("EnumParityBitsOdd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   1 stop bits に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumStopBitsOne {
            get {
                return ResourceManager.GetString("EnumStopBitsOne", resourceCulture);
            }
        }
        
        /// <summary>
        ///   1.5 stop bits に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumStopBitsOnePointFive {
            get {
                return ResourceManager.GetString("EnumStopBitsOnePointFive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   2 stop bits に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string EnumStopBitsTwo {
            get {
                return ResourceManager.GetString("EnumStopBitsTwo", resourceCulture);
            }
        }
    }
}
