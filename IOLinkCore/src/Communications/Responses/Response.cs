/*
 * Turns a received frame, given as separate header and body arrays, into a Header and a typed body
 * chosen by the header's command byte. GWPortBase casts Body to the type mapped here for the
 * command it waited for, so a change to this mapping must match those casts. Both error commands
 * share ErrorBody, which is how Read and Write tell an error reply from a confirmation.
 */
namespace IOLinkCore.Communications.Responses
{
    /// <summary>
    /// Responseデータクラス
    /// </summary>
    internal class Response
    {
        #region Properties

        /// <summary>
        /// Header
        /// Header内「Length」に各コマンドの総容量が記載してある。
        /// Bodyを読む際にはLengthの長さで読み込む。
        /// </summary>
        internal Header Header { get; private set; }

        /// <summary>
        /// Body
        /// </summary>
        internal IBody Body { get; private set; }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="header">ヘッダー部</param>
        /// <param name="body">ボディ部</param>
        internal Response(byte[] header, byte[] body)
        {
            // Header copies only the first five bytes of the array and reads length, type, command
            // and port from fixed offsets.
            this.Header = new Header(header);
            // A command with no case leaves Body null. Each body constructor indexes fixed
            // positions, so a body shorter than its layout makes this constructor throw.
            switch (this.Header.Command)
            {
                case HeaderCommand.ALEVENTIND:
                    this.Body = new EventIndBody(body);
                    break;
                case HeaderCommand.LOCALEVENT:
                    this.Body = new LocalEventBody(body);
                    break;
                case HeaderCommand.GETMODE:
                    this.Body = new GetModeBody(body);
                    break;
                case HeaderCommand.SETPORTCONFIG:
                    this.Body = new SetPortConfigBody(body);
                    break;
                case HeaderCommand.GETPORTCONFIG:
                    this.Body = new GetPortConfigBody(body);
                    break;
                case HeaderCommand.ALREADCON:
                    this.Body = new ReadBody(body);
                    break;
                case HeaderCommand.ALWRITECON:
                    this.Body = new WriteBody(body);
                    break;
                case HeaderCommand.READPROCESSDATA:
                    this.Body = new ReadPDInputsBody(body);
                    break;
                case HeaderCommand.READPROCESSDATAOUTPUTS:
                    this.Body = new ReadPDOutputsBody(body);
                    break;
                case HeaderCommand.ALREADERR:
                case HeaderCommand.ALWRITEERR:
                    this.Body = new ErrorBody(body);
                    break;
                case HeaderCommand.DS_COMMAND:
                    this.Body = new DSCommandBody(body);
                    break;
                case HeaderCommand.DEVICEDISCOVERY:
                    this.Body = new DeviceDiscoveryBody(body);
                    break;
                case HeaderCommand.CONNECT:
                    this.Body = new ConnectBody(body);
                    break;
                case HeaderCommand.GETMASTERINFO:
                    this.Body = new GetMasterInfoBody(body);
                    break;
            }
        }

        #endregion
    }
}
