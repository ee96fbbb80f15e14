/*
 * Builds the WD MAC address setting request in one of two layouts and reads back the device's
 * reply header. Each constructor fills the shared wdCommand struct and fixes commandVersion. The
 * five-string constructor selects version 1 and the request-based one selects version 2. GetBytes
 * then serializes that struct in the matching layout. For a reply, ValidResponse checks its first
 * bytes and SetResponse copies the header into wdResult; WdErrorCode reads the error from that
 * stored header, so it has meaning only after SetResponse has run.
 */
using Solriro.Types;
using System;
using System.Text;
using static Solriro.Types.ConetEnums;

namespace Solriro.Drivers.Solriro
{
    /// <summary>
    /// WD MACアドレス設定用コマンドクラス。
    /// </summary>
    internal class WdMacSettingCommand : WdCommandBase
    {
        /// <summary>
        /// Holds every field either layout may send. Version 1 fills userName and password, version
        /// 2 fills mode and lockCode instead, and the fields a version does not use keep their
        /// defaults.
        /// </summary>
        protected struct TWdMacSettingCommand
        {
            /// <summary>
            /// 共通コマンドヘッダー
            /// </summary>
            public TWdHeader wdHeader;
            /// <summary>
            /// 変更する対象の旧MACアドレス
            /// </summary>
            public byte[] oldMacAddress;
            /// <summary>
            /// ユーザー名
            /// </summary>
            public byte[] userName;
            /// <summary>
            /// パスワード
            /// </summary>
            public byte[] password;
            /// <summary>
            /// 新しいMACアドレス
            /// </summary>
            public byte[] newMacAddress;
            /// <summary>
            /// 機器のロットナンバー
            /// </summary>
            public byte[] lotNumber;

            // ***** Version 2 から追加 *****

            /// <summary>
            /// モード(Version 2 から追加)
            /// 1バイト固定長。0x00固定。
            /// </summary>
            public byte mode;
            /// <summary>
            /// ロック用コード(Version 2 から追加)
            /// 9バイト固定長
            ///   先頭1バイトはロックの状態問い合わせ用の識別子とロック要求フラグからなる
            ///     上位1ビット    ... 1で要求
            ///     残りの下位7ビット ... ロック状態問い合わせ用の識別子
            ///   続く8バイトはパスワード用
            ///     先頭4バイトはロック/解除共通
            ///     続く4バイトがロックと解除でパスワードが異なる
            /// </summary>
            public byte[] lockCode;
        }

        protected struct TWdMacSettingResult
        {
            /// <summary>
            /// 共通コマンドヘッダー
            /// </summary>
            public TWdHeader wdHeader;
        }

        TWdMacSettingCommand wdCommand;
        /// <summary>
        /// Reply header written by SetResponse; until then its Extended byte is 0.
        /// </summary>
        TWdMacSettingResult wdResult;

        //バージョン 1はTWdMacSettingCommand
        //バージョン 2はTWdV2MacSettingRequest
        private int commandVersion = 1;

        /// <summary>
        /// Version 1 の WDコマンド生成用コンストラクタ
        /// </summary>
        /// <param name="oldMacAddress">変更する機器の現在のMACアドレス</param>
        /// <param name="userName">変更対象機器のユーザー名</param>
        /// <param name="password">変更対象機器のパスワード</param>
        /// <param name="newMacAddress">機器に新規設定するMACアドレス</param>
        /// <param name="lotNumber">機器のロットナンバー</param>
        public WdMacSettingCommand(string oldMacAddress, string userName, string password, string newMacAddress, string lotNumber)
        {
            this.wdCommand.wdHeader.Header = 0x88;
            this.wdCommand.wdHeader.Command = WdCommandCode.Mac;
            this.wdCommand.wdHeader.Extended = 0;
            byte[] temp = null;
            // ConvMacAddr fills temp with the parsed address. GetBytes later copies exactly 6
            // bytes from it, so the result must hold at least 6.
            EthernetCommon.ConvMacAddr(oldMacAddress, ref temp, 0);
            this.wdCommand.oldMacAddress = temp;

            this.wdCommand.userName = EthernetCommon.GetBytes(userName);
            this.wdCommand.password = EthernetCommon.GetBytes(password);
            temp = null;
            EthernetCommon.ConvMacAddr(newMacAddress, ref temp, 0);
            this.wdCommand.newMacAddress = temp;

            // GetBytes copies exactly 8 bytes from this array, so the lot number string must yield
            // at least 8 bytes.
            this.wdCommand.lotNumber = EthernetCommon.GetBytes(lotNumber);
        }

        /// <summary>
        /// Version 2 の WDコマンド生成用コンストラクタ
        /// </summary>
        /// <param name="req">WdMacSettingDialogで設定された情報</param>
        public WdMacSettingCommand(TWdV2MacSettingRequest req)
        {
            // Switches GetBytes to the version 2 layout; this constructor never fills userName or
            // password.
            this.commandVersion = 2;
            this.wdCommand.wdHeader.Header = 0x88;
            this.wdCommand.wdHeader.Command = WdCommandCode.Mac;
            this.wdCommand.wdHeader.Extended = 0;

            byte[] temp = null;
            EthernetCommon.ConvMacAddr(req.MacAddress, ref temp, 0);
            this.wdCommand.oldMacAddress = temp;

            this.wdCommand.mode = req.mode;

            // ロック設定用バイト配列作成
            this.wdCommand.lockCode = new byte[9];
            // Bit 7 of the first lock byte is the lock request flag and bits 0-6 carry the status
            // query ID. For example, ID 0x05 becomes 0x85 when locking and stays 0x05 otherwise,
            // and an ID with bit 7 set has that bit cleared when not locking.
            if (req.LockFlag)
            {
                //新規IDでロックをかける場合、ステータス問い合わせIDはそのまま引き継ぐ
                this.wdCommand.lockCode[0] = (byte)(req.LockStatusQueryId | 0x80);
            }
            else
            {
                this.wdCommand.lockCode[0] = (byte)(req.LockStatusQueryId & 0x7F);
            }
            // Both passwords are ASCII-encoded and must each be at most 4 bytes to stay within
            // their slots. A shorter password leaves the rest of its slot zero.
            byte[] pasOld = System.Text.Encoding.ASCII.GetBytes(req.password);
            byte[] pasNew = System.Text.Encoding.ASCII.GetBytes(req.newPassword);
            Buffer.BlockCopy(pasOld, 0, this.wdCommand.lockCode, 1, pasOld.Length);// lockCode[1～4]にロック/解除共通パスワード
            Buffer.BlockCopy(pasNew, 0, this.wdCommand.lockCode, 5, pasNew.Length);// lockCode[5～8]にロック時/解除時の各パスワード

            temp = null;
            EthernetCommon.ConvMacAddr(req.NewMacAddress, ref temp, 0);
            this.wdCommand.newMacAddress = temp;

            // A serial number of up to 8 elements is copied into the front of a zeroed 8-byte
            // field, so a shorter one is zero-padded. A longer one is not copied at all, and the
            // field stays all zero.
            this.wdCommand.lotNumber = new byte[8];
            if (req.SerialNumber.Length <= 8)
            {
                for (int i = 0; i < req.SerialNumber.Length; i++)
                    this.wdCommand.lotNumber[i] =req.SerialNumber[i];
            }
        }
            

        /// <summary>
        /// 実行結果のMAC設定コマンド応答のエラーコードの取得
        /// SetResponse()で、this.wdResult が更新された後に呼び出して使用する。
        /// </summary>
        public WdError WdErrorCode {
            // The reply's third byte, stored by SetResponse, carries the error code.
            get {
                return (WdError)this.wdResult.wdHeader.Extended;
            }
        }

        /// <summary>
        /// 応答データの証果応答データかどうかを判定する
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public bool ValidResponse(byte[] response)
        {
            // Accepts only replies of at least 3 bytes whose first two bytes are 0x88 and 0xC2,
            // which is enough for SetResponse to read the header.
            if (response.Length < 3 || response[0] != 0x88 || response[1] != 0xC2)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// WdMacSettingコマンドバイトデータを作成て返す
        /// </summary>
        /// <returns></returns>
        public override byte[] GetBytes()
        {
            byte[] msg = new byte[1500];    // WDコマンド最大長(TCPの場合 1460)を確保

            int pos = 0;    // バイト配列内の現在位置を管理する

            // ヘッダーの設定
            msg[pos++] = this.wdCommand.wdHeader.Header;
            msg[pos++] = (byte)this.wdCommand.wdHeader.Command;
            msg[pos++] = this.wdCommand.wdHeader.Extended;

            // 変更する対象の旧MACアドレスを設定
            Array.Copy(this.wdCommand.oldMacAddress, 0, msg, pos, 6);
            pos += 6;

            // Version 1 layout: a 1-byte length then the user name, a 1-byte length then the
            // password, the 6-byte new MAC and the 8-byte lot number. For example, a 3-byte user
            // name and a 4-byte password give 3 + 6 + 1 + 3 + 1 + 4 + 6 + 8 = 32 bytes. Each
            // length is cast to a byte, so both must be at most 255 bytes.
            if (this.commandVersion == 1)
            {
                // ユーザー名設定
                msg[pos++] = (byte)this.wdCommand.userName.Length;
                Array.Copy(this.wdCommand.userName, 0, msg, pos, this.wdCommand.userName.Length);
                pos += this.wdCommand.userName.Length;

                // パスワード設定
                msg[pos++] = (byte)this.wdCommand.password.Length;
                Array.Copy(this.wdCommand.password, 0, msg, pos, this.wdCommand.password.Length);
                pos += this.wdCommand.password.Length;

                // 新しいMACアドレスを設定
                Array.Copy(this.wdCommand.newMacAddress, 0, msg, pos, 6);
                pos += 6;

                // 機器のロットナンバーを設定
                Array.Copy(this.wdCommand.lotNumber, 0, msg, pos, 8);
                pos += 8;
            }
            else if (this.commandVersion == 2)
            {
                //モード=0x00
                msg[pos++] = this.wdCommand.mode;
                //ロック情報バイト配列設定
                msg[pos++] = (byte)this.wdCommand.lockCode.Length;
                // The lock code is always 9 bytes, so a version 2 message is always 3 + 6 + 1 + 1
                // + 9 + 6 + 8 = 34 bytes.
                Array.Copy(this.wdCommand.lockCode, 0, msg, pos, this.wdCommand.lockCode.Length);
                pos += this.wdCommand.lockCode.Length;
                //新規MACアドレス
                Array.Copy(this.wdCommand.newMacAddress, 0, msg, pos, 6);
                pos += 6;
                // 機器のロットナンバーを設定
                Array.Copy(this.wdCommand.lotNumber, 0, msg, pos, 8);
                pos += 8;
            }

            // 作成したデータ配列を返す
            Array.Resize<byte>(ref msg, pos);
            return msg;
        }

        protected override void SetResponse(byte[] response)
        {
            // Keeps only the three header bytes of the reply. The array must hold at least 3
            // bytes, which ValidResponse checks.
            this.wdResult.wdHeader.Header = response[0];
            this.wdResult.wdHeader.Command = (WdCommandCode)response[1];
            this.wdResult.wdHeader.Extended = response[2];
        }
    }
}
