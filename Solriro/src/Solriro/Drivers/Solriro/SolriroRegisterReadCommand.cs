/*
 * Builds register-read requests and decodes their responses into SolriroRegisterDataObject. A
 * request is the register ID followed by option bytes that depend on the register: a start index
 * or event ID with a count, the public key with its length, or nothing. A response is the register
 * ID, a result byte and, only when the result is OK, register contents that BytesToRegister
 * decodes with one case per register ID. Variable-length fields go through CheckReadLength, so a
 * bad length throws InvalidDataException. The push and event logs share AnalyzeLogRegisterData,
 * which turns device-relative times into timestamps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Solriro.Models;
using Solriro.Types;
using AldaTia.Utilities.Helpers;
using CustomControls = AldaTia.CustomControls;

namespace Solriro.Drivers.Solriro
{
    /// <summary>
    /// ネットワークユニット コマンド：レジスタ読み出し
    /// </summary>
    internal class SolriroRegisterReadCommand : ConetCommandBase
    {
        #region 構造体

        /// <summary>
        /// Index is used only for the error, warning and file-security registers. Id is used only
        /// for the push and event logs, and PublicKey only for AesSessionKey. CreateRequestOption
        /// ignores any field a register does not use.
        /// </summary>
        public struct TSendParameters 
        {
            /// <summary>
            /// レジスタID
            /// </summary>
            public ConetEnums.RegisterId RegisterId { get; set; }
            /// <summary>
            /// 開始位置
            /// </summary>
            public ushort Index { get; set; }
            /// <summary>
            /// イベントID
            /// </summary>
            public ushort Id { get; set; }
            /// <summary>
            /// 読み出し件数
            /// </summary>
            public ushort CountToRead { get; set; }
            /// <summary>
            /// Aesで使用する公開鍵(64バイト)
            /// </summary>
            public byte[] PublicKey { get; set; }
        }

        /// <summary>
        /// RegisterData stays null unless ResultStatus is OK. It is also null when the register ID
        /// has no decoding case.
        /// </summary>
        public struct TRecvParameters
        {
            /// <summary>
            /// レジスタID
            /// </summary>
            public ConetEnums.RegisterId RegisterId { get; set; }
            /// <summary>
            /// 読み出し結果
            /// </summary>
            public ConetEnums.RegisterResult ResultStatus { get; set; }
            /// <summary>
            /// レジスタの読み出しデータ
            /// </summary>
            public SolriroRegisterDataObject RegisterData { get; set; }
        }
        #endregion
        /// <summary>
        /// コマンドパラメータ
        /// </summary>
        private TSendParameters sendParams;

        /// <summary>
        /// レジスタ読み出し要求コマンドを生成します。
        /// </summary>
        /// 
        /// <param name="dstId">min</param>
        /// <param name="srcId"></param>
        /// <param name="sendParams"></param>
        /// <param name="security"></param>
        /// <param name="encryption"></param>
        public SolriroRegisterReadCommand(
            DeviceId dstId,
            DeviceId srcId,
            TSendParameters sendParams,
            SolriroSecurityArea.TSendParameters security,
            AldaTia.Utilities.Helpers.AESParameters encryption = null)
            : base(dstId, srcId, security, encryption)
        {
            // The struct is copied, so later changes to the caller's copy do not alter this
            // request. The PublicKey array inside it is still shared.
            this.sendParams = sendParams;
        }

        /// <summary>
        /// レジスタ読み出し応答コマンドを生成します。
        /// </summary>
        /// <param name="responseData"></param>
        /// <param name="timeStamp"></param>
        public SolriroRegisterReadCommand(byte[] responseData, DateTime timeStamp)
            : base(responseData, timeStamp)
        {
        }

        /// <summary>
        /// 受信したパラメータ
        /// </summary>
        public TRecvParameters RecvParameters { get; private set; }


        public static bool ValidResponse(byte[] response)
        {
            // Compares only the first four bytes against a fixed pattern. An array shorter than
            // four bytes throws IndexOutOfRangeException instead of returning false.
            if (response[0] == 0x88 && response[1] == 0x30 && response[2] == 0x07 &&response[3] == 0x10)
            {
                return true;
            }
            return false;
        }

        public override ConetEnums.ConetCommandCode GetCommandCode()
        {
            return ConetEnums.ConetCommandCode.RegRead;
        }

        /// <summary>
        /// 読出しデータのバイトコードに変換します。
        /// </summary>
        /// <returns></returns>
        protected override Byte[] GetRequestDataBytes()
        {
            // The register ID goes first, followed by the options from CreateRequestOption, which
            // may be empty. For example, a Name read carries only the register ID.
            using (var ms = new CustomControls.CustomMemoryStream(true))
            {
                // レジスタ番号
                ms.Write((ushort)sendParams.RegisterId);


                // レジスタ番号に応じたオプションを生成
                ms.Write(this.CreateRequestOption(sendParams.RegisterId));


                return ms.ToArray();
            }

        }

        /// <summary>
        /// 読出しデータのデータバイトをオブジェクトへ設定します。
        /// </summary>
        /// <param name="dataBytes">読出しデータのデータバイト</param>
        protected override void SetResponseDataBytes(Byte[] dataBytes)
        {
            // Parses the register ID and result byte, then decodes the rest only on OK.
            // RecvParameters is replaced only after parsing finishes, so an exception during
            // decoding leaves the previous value in place.
            using (var ms = new CustomControls.CustomMemoryStream(dataBytes, true))
            {
                TRecvParameters result = new TRecvParameters();

                // 結果を確認して、結果を格納する

                // レジスタ番号
                result.RegisterId = (ConetEnums.RegisterId)ms.ReadToUshort();
                // 　リード結果
                result.ResultStatus = (ConetEnums.RegisterResult)(ms.ReadByte());

                // OKの場合はレジスタの中身
                if (result.ResultStatus == ConetEnums.RegisterResult.OK)
                {
                    // Everything after the ushort ID and the result byte is register data. For a
                    // 20-byte response, Position is 3 at this point, so 17 bytes are passed on.
                    Byte[] regData = ms.Read(dataBytes.Length - (int)ms.Position);
                    result.RegisterData = BytesToRegister(result.RegisterId, regData);
                }

                this.RecvParameters = result;

            }
        }

        /// <summary>
        /// レジスタ番号に応じたオプションを生成する
        /// </summary>
        /// <param name="regId"></param>
        /// <returns></returns>
        private byte[] CreateRequestOption(ConetEnums.RegisterId regId)
        {
            // The option layout is chosen from the register ID alone. Registers not listed send no
            // options.
            switch (regId)
            {
                // Paged registers: the request gives a start index and then an entry count.
                case ConetEnums.RegisterId.ErrorInfo:
                case ConetEnums.RegisterId.WarningInfo:
                case ConetEnums.RegisterId.FileSecurityDefinitions:
                    using (var ms = new CustomControls.CustomMemoryStream(true))
                    {
                        // 開始位置
                        ms.Write(sendParams.Index);
                        // 読み出し件数
                        ms.Write(sendParams.CountToRead);

                        // byte[]化して返す
                        return ms.ToArray();
                    }

                // Log registers are addressed by event ID instead of by index, followed by the
                // same count field.
                case ConetEnums.RegisterId.PushInfo:
                case ConetEnums.RegisterId.EventLog:
                    using (var ms = new CustomControls.CustomMemoryStream(true))
                    {
                        // イベントID
                        ms.Write(sendParams.Id);
                        // 件数
                        ms.Write(sendParams.CountToRead);

                        // byte[]化して返す
                        return ms.ToArray();
                    }

                case ConetEnums.RegisterId.AesSessionKey:
                    using (var ms = new CustomControls.CustomMemoryStream(true))
                    {
                        // PublicKey must be set for this register: a null key throws
                        // NullReferenceException when Length is read. A 64-byte key gives a length
                        // field of 64 followed by the key.
                        var bytes = sendParams.PublicKey;

                        ms.Write((ushort)bytes.Length);
                        ms.Write(bytes);
                        return ms.ToArray();
                    }
                default:
                    // A fresh empty array, so the request for any other register is just the
                    // register ID.
                    return new byte[0];
            }
        }

        /// <summary>
        /// 取得したバイトデータをレジスタオブジェクトに変換する。
        /// </summary>
        /// <param name="regId">レジスタID</param>
        /// <param name="regDataBytes">レジスタの中身</param>
        /// <returns></returns>
        private SolriroRegisterDataObject BytesToRegister(ConetEnums.RegisterId regId, byte[] regDataBytes)
        {
            // Each case builds a new data object, reads fields in the order the device sends them
            // and sets only the property for that register. Reordering any read shifts every later
            // field.
            switch (regId)
            {
                case ConetEnums.RegisterId.Name:
                    // A character-code byte picks the encoding, then a one-byte length limits the
                    // name to at most 255 bytes.
                    using (var ms = new CustomControls.CustomMemoryStream(regDataBytes, true))
                    {
                        // 文字エンコード
                        var charCode = (ConetEnums.CharacterCodes)ms.ReadByte();
                        // 名称長
                        var nameLength = (byte)ms.ReadByte();
                        // 表示用名称
                        var name = ms.ReadToString(nameLength, ConetCommandConverter.GetEncoding(charCode));
                        
                        return new SolriroRegisterDataObject()
                        {
                            Name = name
                        };
                    }


                case ConetEnums.RegisterId.HardwareInfo:

                    // Fixed 32-byte layout: four bytes of system version, four bytes that are read
                    // and discarded, then six four-byte version fields.
                    using (var ms = new CustomControls.CustomMemoryStream(regDataBytes, true))
                    {
                        // 機器情報
                        HardwareInfo objHardwareInfo = new HardwareInfo();
                        // 創エ有シEスユフニフEァクワチイシEスユフニフEァ 4
                        objHardwareInfo.SystemVersion = ms.Read(4);
                        // 予約
                        ms.Read(4);
                        // 創エシEスユフニフEァパヨヨシEスユフニフEァ１　4
                        objHardwareInfo.OtherVersion1 = ms.Read(4);
                        // 創エシEスユフニフEァパヨヨシEスユフニフEァ２ 4
                        objHardwareInfo.OtherVersion2 = ms.Read(4);
                        // 創エシEスユフニフEァパヨヨシEスユフニフEァ３ 4
                        objHardwareInfo.OtherVersion3 = ms.Read(4);
                        // 創エシEスユフニフEァパヨヨシEスユフニフEァ４ 4
                        objHardwareInfo.OtherVersion4 = ms.Read(4);
                        // 創エシEスユフニフEァパヨヨシEスユフニフEァ５ 4
                        objHardwareInfo.OtherVersion5 = ms.Read(4);
                        // 創エシEスユフニフEァパヨヨシEスユフニフEァ６ 4
                        objHardwareInfo.OtherVersion6 = ms.Read(4);

                        // オブジェクトの生成
                        return new SolriroRegisterDataObject()
                        {
                            HardwareInfo = objHardwareInfo
                        };
                    }

                // Keeps only the first two bytes of the register data as the filter.
                case ConetEnums.RegisterId.ResponceFilter:

                    
                    // コマンド応答フィルタ
                    return new SolriroRegisterDataObject()
                    {
                        ResponceFilter = AldaTia.Utilities.Helpers.ByteHelper.GetSubArray(regDataBytes, 0, 2)
                    };
                
                // Only the first byte is used. Empty register data throws
                // IndexOutOfRangeException.
                case ConetEnums.RegisterId.OperationStatus:
                    // 現在の動作状態

                    return new SolriroRegisterDataObject()
                    {
                        OperationStatus = (ConetEnums.OperationTypes)regDataBytes[0]
                    };

                case ConetEnums.RegisterId.ErrorInfo:
                    // エラー
                    using (var ms = new CustomControls.CustomMemoryStream(regDataBytes, true))
                    {
                        var list = new List<DeviceError>() ;
                        // Every entry in one response gets the product ID of the source in the
                        // response header.
                        int pid = Header.Source.ProductId;
                        byte count = (byte)ms.ReadByte();

                        // The leading count byte does not bound this loop. Records are read until
                        // no bytes remain.
                        while (ms.Length > ms.Position)
                        {
                            var length = ms.ReadToUshort();
                            byte level = (byte)ms.ReadByte();
                            var id = ms.ReadToUshort();
                            // The length field covers the level, ID and message but not itself. A
                            // length of 10 leaves 7 message bytes. A length below 3, or one that
                            // runs past the end of the data, throws InvalidDataException.
                            var msgBytes = ms.Read(CheckReadLength(ms, length - 3));
                            // The message is ASCII text split on commas into the parts passed to
                            // DeviceError. Text with no comma gives a one-element array.
                            var strArray = Encoding.ASCII.GetString(msgBytes).Split(',');
                            
                            list.Add(new DeviceError(pid, id, level, strArray, ConetEnums.DeviceNotifyTypes.Error));
                        }

                        return new SolriroRegisterDataObject()
                        {
                            // レジスタ番号
                            ErrorInfo = new SolriroRegisterDataObject.TRegErrorInfo()
                            {
                                // エラー発生中断定件数
                                Count = count,
                                // エラーの情報
                                Errors = list
                            },
                        };
                    }

                // Same record layout and loop as ErrorInfo; the only difference is the Warning
                // notify type on each entry.
                case ConetEnums.RegisterId.WarningInfo:

                    // ワーニング
                    using (var ms = new CustomControls.CustomMemoryStream(regDataBytes, true))
                    {
                        var list = new List<DeviceError>();
                        int pid = Header.Source.ProductId;
                        byte count = (byte)ms.ReadByte();

                        while (ms.Length > ms.Position)
                        {
                            var length = ms.ReadToUshort();
                            byte level = (byte)ms.ReadByte();
                            var id = ms.ReadToUshort();
                            var msgBytes = ms.Read(CheckReadLength(ms, length - 3));
                            var strArray = Encoding.ASCII.GetString(msgBytes).Split(',');

                            list.Add(new DeviceError(pid, id, level, strArray, ConetEnums.DeviceNotifyTypes.Warning));
                        }

                        return new SolriroRegisterDataObject()
                        {
                            // レジスタ番号
                            WarningInfo = new SolriroRegisterDataObject.TRegWarningInfo()
                            {
                                // エラー発生中断定件数
                                Count = count,
                                // エラーの情報
                                Warnings = list
                            },
                        };
                    }

                // Push and event-log registers share AnalyzeLogRegisterData and both fill
                // PushLogInfo.
                case ConetEnums.RegisterId.PushInfo:
                    return new SolriroRegisterDataObject()
                    {
                        PushLogInfo = AnalyzeLogRegisterData(regDataBytes)
                    };

                // A uint run-time counter comes before the clock value. ReadToDateTime is called
                // with false, as in the log decoder.
                case ConetEnums.RegisterId.TimeInfo:
                    // 時刻情報
                    using (var ms = new CustomControls.CustomMemoryStream(regDataBytes, true))
                    {
                        // 稼動時間(RUNTIME)
                        uint runTime = ms.ReadToUint();
                        // クロック(CLOCK)
                        DateTime clockTime = ms.ReadToDateTime(false);

                        return new SolriroRegisterDataObject()
                        {
                            TimeInfo = new SolriroRegisterDataObject.TRegTimeInfo()
                            {
                                RunTime = runTime,
                                ClockTime = clockTime
                            }
                        };
                    }

                case ConetEnums.RegisterId.Sntp:
                    using (var ms = new CustomControls.CustomMemoryStream(regDataBytes, true))
                    {
                        // Object initializer assignments run in textual order, so the reads follow
                        // the wire layout. First come the state and address type, then a fixed
                        // 256-byte ASCII address with trailing NUL characters trimmed, then the
                        // time-zone offset.
                        return new SolriroRegisterDataObject()
                        {
                            Sntp = new Sntp
                            {
                                State = (ConetEnums.SntpState)(byte)ms.ReadByte(),
                                AddressType = (ConetEnums.SntpAddressTypes)(byte)ms.ReadByte(),
                                Address = ms.ReadToString(256,ASCIIEncoding.ASCII).TrimEnd(new Char[1]),
                                TimeZoneOffset = ms.ReadToUshort(),
                            }
                        };
                    }

                case ConetEnums.RegisterId.FileTransferInfo:
                    using (var ms = new CustomControls.CustomMemoryStream(regDataBytes, true))
                    {
                        // A character-code byte, then a ushort fragment size. No further bytes are
                        // read.
                        var charCode = (ConetEnums.CharacterCodes)ms.ReadByte();
                        var fragSize = ms.ReadToUshort();

                        // オブジェクトの生成
                        return new SolriroRegisterDataObject()
                        {
                            FileTransferInfo = new SolriroRegisterDataObject.TRegFileTransferInfo()
                            {
                                CharacterCode = charCode,
                                UploadFragmentSize = fragSize
                            }
                        };
                    }

                case ConetEnums.RegisterId.RegisterSecurityDefinitions:
                    using (var ms = new CustomControls.CustomMemoryStream(regDataBytes, true))
                    {
                        // Unlike the other record loops, this one is bounded by the leading count
                        // byte. Each entry is a ushort register ID and two option bytes. Bytes
                        // after count entries are ignored.
                        var count = (byte)ms.ReadByte();
                        var defDict = new Dictionary<ConetEnums.RegisterId,SecurityInfo.TRegSecurity>();
                        for (int i = 0; i < count; i++)
                        {
                            var defRegId = (ConetEnums.RegisterId)ms.ReadToUshort();
                            var option = (ConetEnums.SecurityOptions)(byte)ms.ReadByte();
                            var option2 = (ConetEnums.SecurityOptions)(byte)ms.ReadByte();

                            // Dictionary.Add throws ArgumentException if the same register ID
                            // appears twice.
                            defDict.Add(defRegId,new SecurityInfo.TRegSecurity(option,option2));
                        }

                        return new SolriroRegisterDataObject()
                        {
                            RegisterSecurityDefinition = new SolriroRegisterDataObject.TRegSecurityDefinition
                            {
                                Definitions = defDict
                            }
                        };
                    }

                case ConetEnums.RegisterId.FileSecurityDefinitions:
                    using (var ms = new CustomControls.CustomMemoryStream(regDataBytes, true))
                    {
                        var defList = new List<Tuple<Byte[],List<Tuple<ConetEnums.ConetCommandCode, ConetEnums.SecurityOptions?>>>>();
                        // TotalCount is stored as sent. The loop below still runs until the data
                        // ends, not for count entries.
                        var count = ms.ReadToUshort();
                        while (ms.Length > ms.Position)
                        {
                            var def = new List<Tuple<ConetEnums.ConetCommandCode, ConetEnums.SecurityOptions?>>();
                            
                            // The record length is read but is not used to find the next record.
                            // The position moves only through the fields actually parsed.
                            var length = ms.ReadToUshort();
                            byte mode = (byte)ms.ReadByte();
                            // The command order matches the bit pairs of the mode byte, from the
                            // most significant pair down.
                            var commands = new List<ConetEnums.ConetCommandCode> { 
                                ConetEnums.ConetCommandCode.FileRead,
                                ConetEnums.ConetCommandCode.FileReadRequest,
                                ConetEnums.ConetCommandCode.FileWrite,
                                ConetEnums.ConetCommandCode.FileWriteRequest,
                            };

                            byte m;
                            byte n = 0xC0;

                            for (int i = 0; i < commands.Count;i++)
                            {
                                // The mask shifts two bits per command: 0xC0, 0x30, 0x0C, 0x03. If
                                // the low bit of a pair (0x55 mask) is set, an option byte
                                // follows, read in command order. If only the high bit (0xAA mask)
                                // is set, the command is added with a null option. Both bits set
                                // is treated as the low-bit case, and both clear leaves the
                                // command out. For example, mode 0x9C gives FileRead with null,
                                // FileReadRequest and FileWrite each with an option byte, and no
                                // FileWriteRequest entry.
                                var pos = (byte)(n >> (i * 2));
                                if ((m = (byte)(mode & pos)) > 0)
                                {
                                    if ((m & 0x55) > 0)
                                    {
                                        def.Add(new Tuple<ConetEnums.ConetCommandCode, ConetEnums.SecurityOptions?>(commands[i], (ConetEnums.SecurityOptions)(byte)ms.ReadByte()));
                                    }
                                    else if ((m & 0xAA) > 0)
                                    {
                                        def.Add(new Tuple<ConetEnums.ConetCommandCode, ConetEnums.SecurityOptions?>(commands[i], null));
                                    }
                                }
                            }
                            // After the command settings comes the file name: a ushort length,
                            // then that many raw bytes, checked against the remaining data.
                            var len = ms.ReadToUshort();
                            var fileName = ms.Read(CheckReadLength(ms, len));
                            defList.Add(new Tuple<byte[], List<Tuple<ConetEnums.ConetCommandCode, ConetEnums.SecurityOptions?>>>(fileName, def));
                        }

                        return new SolriroRegisterDataObject()
                        {
                            FileSecurityDefinitions = new SolriroRegisterDataObject.TFileSecurityDefinition
                            {
                                TotalCount = count,
                                Definitions = defList
                            }
                        };
                    }


                case ConetEnums.RegisterId.AuthSetting:

                    using (var ms = new CustomControls.CustomMemoryStream(regDataBytes, true))
                    {
                        // Only the status byte is decoded. Any bytes after it are ignored, and the
                        // password fields get empty values.
                        var status= (byte)ms.ReadByte();

                        return new SolriroRegisterDataObject()
                        {
                            AuthSetting = new SolriroRegisterDataObject.TRegAuthSetting
                            {
                                AuthenticationStatus = status,
                                Password = new System.Security.SecureString(),
                                PassLen = 0
                            }
                        };

                    }

                case ConetEnums.RegisterId.AesSessionKey:
                    using (var ms = new CustomControls.CustomMemoryStream(regDataBytes, true))
                    {
                        // A ushort length, then the key bytes. The length is checked, so a value
                        // past the end of the data throws.
                        var len = ms.ReadToUshort();
                        var bytes = ms.Read(CheckReadLength(ms, len));
                        return new SolriroRegisterDataObject()
                        {
                            AesSessionKey = bytes
                        }; 
                    }

                case ConetEnums.RegisterId.IPv4_Main:
                    using (var ms = new CustomControls.CustomMemoryStream(regDataBytes, true))
                    {
                        // Fixed layout: DHCP mode; address, subnet and gateway; DNS mode;
                        // preferred and alternate DNS; MAC address; then two 5-byte port blocks
                        // decoded by BytesToPortInfo.
                        var data = new EthernetOptions();

                        data.Dhcp = (ConetEnums.DhcpMode)ms.ReadByte();
                        data.IpAddress = ms.ReadToIPv4Address().ToString();
                        data.Subnet = ms.ReadToIPv4Address().ToString();
                        data.Gateway = ms.ReadToIPv4Address().ToString();

                        data.Dns = (ConetEnums.DnsMode)ms.ReadByte();
                        data.PreferredDns = ms.ReadToIPv4Address().ToString();
                        data.AlternateDns = ms.ReadToIPv4Address().ToString();

                        data.MacAddress = ConvertHelper.ToString(ms.ReadToMacAddress());

                        data.Port1 = ConetCommandConverter.BytesToPortInfo(ms.Read(5));
                        data.Port2 = ConetCommandConverter.BytesToPortInfo(ms.Read(5));

                        

                        return new SolriroRegisterDataObject()
                        {
                            IPv4Main = data
                        };
                    }

                case ConetEnums.RegisterId.IPv4_Sub:
                    using (var ms = new CustomControls.CustomMemoryStream(regDataBytes, true))
                    {
                        // Decodes the same layout as the IPv4_Main case.
                        var data = new EthernetOptions();

                        data.Dhcp = (ConetEnums.DhcpMode)ms.ReadByte();
                        data.IpAddress = ms.ReadToIPv4Address().ToString();
                        data.Subnet = ms.ReadToIPv4Address().ToString();
                        data.Gateway = ms.ReadToIPv4Address().ToString();

                        data.Dns = (ConetEnums.DnsMode)ms.ReadByte();
                        data.PreferredDns = ms.ReadToIPv4Address().ToString();
                        data.AlternateDns = ms.ReadToIPv4Address().ToString();

                        data.MacAddress = ConvertHelper.ToString(ms.ReadToMacAddress());

                        data.Port1 = ConetCommandConverter.BytesToPortInfo(ms.Read(5));
                        data.Port2 = ConetCommandConverter.BytesToPortInfo(ms.Read(5));



                        return new SolriroRegisterDataObject()
                        {
                            IPv4Main = data
                        };
                    }

                case ConetEnums.RegisterId.IPv6_Main:

                    using (var ms = new CustomControls.CustomMemoryStream(regDataBytes, true))
                    {
                        var data = new EthernetOptions();

                        // Same field order as the IPv4 cases but with IPv6 addresses. The one
                        // difference is the subnet, a single byte stored as decimal text: a byte
                        // of 64 becomes "64".
                        data.Dhcp = (ConetEnums.DhcpMode)ms.ReadByte();
                        data.IpAddress = ms.ReadToIPv6Address().ToString();
                        data.Subnet = ms.ReadByte().ToString();
                        data.Gateway = ms.ReadToIPv6Address().ToString();

                        data.Dns = (ConetEnums.DnsMode)ms.ReadByte();
                        data.PreferredDns = ms.ReadToIPv6Address().ToString();
                        data.AlternateDns = ms.ReadToIPv6Address().ToString();

                        data.MacAddress = ConvertHelper.ToString(ms.ReadToMacAddress());

                        data.Port1 = ConetCommandConverter.BytesToPortInfo(ms.Read(5));
                        data.Port2 = ConetCommandConverter.BytesToPortInfo(ms.Read(5));

                        return new SolriroRegisterDataObject()
                        {
                            IPv6Main = data
                        };
                    }

                case ConetEnums.RegisterId.IPv6_Sub:
                    using (var ms = new CustomControls.CustomMemoryStream(regDataBytes, true))
                    {
                        // Decodes the same layout as the IPv6_Main case.
                        var data = new EthernetOptions();

                        data.Dhcp = (ConetEnums.DhcpMode)ms.ReadByte();
                        data.IpAddress = ms.ReadToIPv6Address().ToString();
                        data.Subnet = ms.ReadByte().ToString();
                        data.Gateway = ms.ReadToIPv6Address().ToString();

                        data.Dns = (ConetEnums.DnsMode)ms.ReadByte();
                        data.PreferredDns = ms.ReadToIPv6Address().ToString();
                        data.AlternateDns = ms.ReadToIPv6Address().ToString();

                        data.MacAddress = ConvertHelper.ToString(ms.ReadToMacAddress());

                        data.Port1 = ConetCommandConverter.BytesToPortInfo(ms.Read(5));
                        data.Port2 = ConetCommandConverter.BytesToPortInfo(ms.Read(5));

                        return new SolriroRegisterDataObject()
                        {
                            IPv6Main = data
                        };
                    }



                case ConetEnums.RegisterId.Serial:

                    // シリアル情報
                    using (var ms = new CustomControls.CustomMemoryStream(regDataBytes, true))
                    {
                        // Four single bytes, in order baud rate, data bits, parity and stop bits,
                        // cast straight to the enums. The values are not checked against the enum
                        // members.
                        SerialOptions options = new SerialOptions();
                        options.Baundrate = (ConetEnums.Baudrates)ms.ReadByte();
                        options.DataBit = (ConetEnums.DataBits)ms.ReadByte();
                        options.ParityBit = (ConetEnums.ParityBits)ms.ReadByte();
                        options.StopBit = (ConetEnums.StopBits)ms.ReadByte();

                        return new SolriroRegisterDataObject()
                        {
                            Serial = options
                        };

                    }

                case ConetEnums.RegisterId.EventLog:
                    return new SolriroRegisterDataObject()
                    {
                        PushLogInfo = AnalyzeLogRegisterData(regDataBytes)
                    };
                default:
                    // An unknown register ID is logged and gives null, which leaves RegisterData
                    // null in the received parameters.
                    AldaTia.Logs.ConetLog.Print(AldaTia.Logs.LogLevels.ERROR,AldaTia.Logs.LogTypes.System,"定義されていないREGIDが選択されています。", 2);
                    return default(SolriroRegisterDataObject);
            }

        }

        /// <summary>
        /// 読み出し長がストリームの残りデータ内に収まっているか確認する
        /// </summary>
        private static int CheckReadLength(CustomControls.CustomMemoryStream ms, int size)
        {
            // Rejects negative sizes, which arise when a record's length field is smaller than its
            // fixed part. Also rejects sizes past the remaining bytes: with 5 bytes left, a size
            // of 7 throws InvalidDataException.
            if (size < 0 || size > ms.Length - ms.Position)
            {
                throw new System.IO.InvalidDataException("レジスタデータの長さが不正です。");
            }
            return size;
        }

        private SolriroRegisterDataObject.TRegPushLog AnalyzeLogRegisterData(byte[] regDataBytes)
        {
            using (var ms = new CustomControls.CustomMemoryStream(regDataBytes, true))
            {
                List<DeviceEvent> list = new List<DeviceEvent>();
                var pid = Header.Source.ProductId;
                // The header is a request flag byte (any nonzero value counts as true), a uint
                // tick count, the device clock, the startup ID and the record count.
                var reqLog = (ms.ReadByte() == 0 ? false : true);
                var ticks = ms.ReadToUint();
                var clockTime = ms.ReadToDateTime(false);
                var startupId = ms.ReadToUshort();
                var count = ms.ReadToUshort();

                // Base time for the events is the local receive time minus the tick count in
                // seconds. A response received at 10:02:00 with ticks 120 gives 10:00:00.
                var receiveTime = this.ReceivedTimeStamp - TimeSpan.FromSeconds(ticks);
                // ログ数だけ繰り返し
                while (ms.Length > ms.Position)
                {
                    // プッシュログ(
                    // ログ長
                    var length = ms.ReadToUshort();
                    // イベントID
                    var id = ms.ReadToUshort();

                    // 現在時刻を取得
                    bool bStartup = (clockTime == ConvertHelper.ToDateTime(UInt32.MaxValue,false))?false:true;
                    // bStartup depends only on the header clock. If the clock equals
                    // UInt32.MaxValue converted by ConvertHelper, each record carries a uint tick
                    // count instead of a date-time.
                    DateTime eveTime=default(DateTime);
                    UInt32 eveTicks=0;

                    if(bStartup)
                    {
                        eveTime = ms.ReadToDateTime(false);
                    }else{
                        eveTicks = ms.ReadToUint();
                    }
                    // エラーレベル
                    byte level = (byte)ms.ReadByte();

                    // 表示ログ
                    var logId = ms.ReadToUshort();
                    // The message length is the record length minus 9, so a length of 15 leaves 6
                    // message bytes. A length under 9 throws InvalidDataException.
                    var msgBytes = ms.Read(CheckReadLength(ms, length - 9));

                    var strArray = Encoding.ASCII.GetString(msgBytes).Split(',');
                    if (bStartup)
                    {
                        // When the device clock is set, the event's own date-time is used as read.
                        list.Add(new DeviceEvent(pid, logId, level, strArray, id, eveTime, reqLog, receiveTime, DeviceEvent.Levels.Infomation));
                    }
                    else
                    {
                        if (reqLog)
                        {
                            // For requested logs with no clock, only event IDs after the startup
                            // ID get a computed time. Older IDs get default(DateTime).
                            if (id > startupId)
                            {
                                // The time is rebuilt from the current local time: now, minus the
                                // header ticks, plus the event ticks. With ticks 1000 and event
                                // ticks 400, the event lands 600 seconds before now.
                                var timestamp = DateTime.Now - TimeSpan.FromSeconds(ticks) + TimeSpan.FromSeconds(eveTicks);
                                list.Add(new DeviceEvent(pid, logId, level, strArray, id, timestamp, reqLog, receiveTime, DeviceEvent.Levels.Infomation));
                            }
                            else
                            {
                                list.Add(new DeviceEvent(pid, logId, level, strArray, id, default(DateTime), reqLog, receiveTime, DeviceEvent.Levels.Infomation));
                            }
                        }
                        else
                        {
                            var timestamp = DateTime.Now - TimeSpan.FromSeconds(ticks) + TimeSpan.FromSeconds(eveTicks);
                            list.Add(new DeviceEvent(pid, logId, level, strArray, id, timestamp, reqLog, receiveTime, DeviceEvent.Levels.Infomation));
                        }
                    }
                }

                // Count is the header value, not the number of parsed events.
                return new SolriroRegisterDataObject.TRegPushLog()
                {
                    StartupId = startupId,
                    Count = count,
                    Events = list
                };
            }
        }
    }
}
