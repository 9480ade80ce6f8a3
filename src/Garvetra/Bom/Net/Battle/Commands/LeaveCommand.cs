/*
 * Carries a player leaving a battle in three forms keyed on Header.Command. The request has an
 * empty body. The response and the notification both carry a player index byte and a result byte.
 * Size returns 0 or 2 depending on the command. Deserialize and Serialize use that Size both to
 * check that there is room and to size the stream window they read or write through.
 * SetRequestValues only stamps the request command, since the request has nothing else to send.
 */
namespace Garvetra.Bom.Net.Battle.Commands
{
    using Garvetra.Absoc;

    /// <summary>
    /// 退出要求／通知コマンド
    /// </summary>
    public class LeaveCommand : SocketCommand
    {
        public const uint REQUEST = Command.BATTLE_LEAVE_REQ;
        public const uint RESPONSE = Command.BATTLE_LEAVE_RES;
        public const uint PUBLISH = Command.BATTLE_LEAVE_NTC;

        /// <summary>プレイヤーのインデックス</summary>
        public sbyte PlayerIndex { get; private set; }

        /// <summary>応答コード</summary>
        public LeaveResultCode ResultCode { get; private set; }

        /// <summary>コンストラクタ</summary>
        public LeaveCommand()
        {
            // EMPTY and -1 are the values before anything is parsed; Deserialize restores them
            // before it reads.
            PlayerIndex = -1;
            ResultCode = LeaveResultCode.EMPTY;
        }

        /// <summary>データサイズ</summary>
        public override uint Size
        {
            get
            {
                // Body bytes: 0 for the request and for any unknown command, 2 for the response
                // and the notification.
                uint size = 0;

                if (Header.Command == Command.BATTLE_LEAVE_REQ)
                {
                    // なし
                }
                else if (Header.Command == Command.BATTLE_LEAVE_RES)
                {
                    size = 2;
                }
                else if (Header.Command == Command.BATTLE_LEAVE_NTC)
                {
                    size = 2;
                }

                return size;
            }
        }

        /// <summary>送信パラメータのセット</summary>
        public void SetRequestValues()
        {
            Header.Reset();
            // The command must be set before Serialize, because Size and the branches read it.
            Header.Command = Command.BATTLE_LEAVE_REQ;
            // なし
        }

        /// <summary>コマンドを逆直列化する</summary>
        /// <param name="buffer">通信バッファ</param>
        /// <param name="offset">受信開始オフセット</param>
        /// <param name="length">受信バッファブロックの長さ</param>
        /// <returns>解析したバッファのサイズ ※０より小さい場合はエラー</returns>
        public override int Deserialize(byte[] buffer, int offset, int length)
        {
            Header.Reset();

            PlayerIndex = -1;
            ResultCode = LeaveResultCode.EMPTY;

            // pos counts the bytes consumed from offset, while length is checked as an end index
            // against offset + pos.
            int pos = 0;
            // 最低限のヘッダサイズをチェックでコマンドの先頭を見つける
            if (length - (offset + pos) >= Consts.SIZE_OF_HEADER)
            {
                pos += Header.Deserialize(buffer, offset + pos, length);
                // After the header is read, Size follows its command, so the check below needs 0
                // body bytes for a request and 2 for a reply.
                if (pos > 0)
                {
                    // 受信したバッファサイズが残りのデータサイズ以下なのでエラー
                    if (length - (offset + pos) >= Size)
                    {
                        // A request has an empty body, so it parses successfully with only the
                        // header consumed.
                        if (Header.Command == Command.BATTLE_LEAVE_REQ)
                        {
                            // なし
                        }
                        else if (Header.Command == Command.BATTLE_LEAVE_RES)
                        {
                            // The window length comes from Size, which is 2 here, matching the two
                            // single-byte reads.
                            using (var ms = new System.IO.MemoryStream(buffer, offset + pos, (int)Size, false))
                            {
                                using (var bw = new System.IO.BinaryReader(ms))
                                {
                                    PlayerIndex = bw.ReadSByte(); pos++;
                                    // Enum.ToObject keeps any byte, so an undefined code still
                                    // becomes a LeaveResultCode value.
                                    ResultCode = (LeaveResultCode)System.Enum.ToObject(typeof(LeaveResultCode), bw.ReadByte()); pos++;
                                }
                            }
                        }
                        else if (Header.Command == Command.BATTLE_LEAVE_NTC)
                        {
                            using (var ms = new System.IO.MemoryStream(buffer, offset + pos, (int)Size, false))
                            {
                                using (var bw = new System.IO.BinaryReader(ms))
                                {
                                    PlayerIndex = bw.ReadSByte(); pos++;
                                    ResultCode = (LeaveResultCode)System.Enum.ToObject(typeof(LeaveResultCode), bw.ReadByte()); pos++;
                                }
                            }
                        }
                        else
                        {
                            // 認識しないコマンドなのでヘッダをリセット
                            Header.Reset();
                        }
                    }
                    else
                    {
                        // データが不足してるのでエラー
                        Header.Reset();
                    }
                }
            }

            // Any header reset above makes this return 0; otherwise it returns the header size
            // plus 0 or 2.
            return Header.Command > 0 ? pos : 0;
        }

        /// <summary>コマンドを直列化する</summary>
        /// <param name="buffer">通信バッファ</param>
        /// <param name="offset">直列化データの書き込み開始オフセット</param>
        /// <returns>直列化したバッファのサイズ</returns>
        public override int Serialize(byte[] buffer, int offset)
        {
            // Returns the bytes written: the header alone for a request or when the body does not
            // fit, and the header plus 2 for a reply.
            int pos = 0;
            // バッファに書き込む
            if ((buffer.Length - (offset + pos)) >= Consts.SIZE_OF_HEADER)
            {
                pos += this.Header.Serialize(buffer, offset + pos);

                // バッファに送信データが収まらない
                if ((buffer.Length - (offset + pos)) >= Size)
                {
                    // The request writes nothing after the header, so the returned count equals
                    // the header size.
                    if (Header.Command == Command.BATTLE_LEAVE_REQ)
                    {
                        // なし
                    }
                    else if (Header.Command == Command.BATTLE_LEAVE_RES)
                    {
                        // The window length is Size (2), and a MemoryStream built over a fixed
                        // array cannot grow, so writing past the two bytes would throw.
                        using (var ms = new System.IO.MemoryStream(buffer, offset + pos, (int)Size, true))
                        {
                            using (var bw = new System.IO.BinaryWriter(ms))
                            {
                                bw.Write(PlayerIndex); pos++;
                                bw.Write((byte)ResultCode); pos++;
                            }
                        }
                    }
                    else if (Header.Command == Command.BATTLE_LEAVE_NTC)
                    {
                        using (var ms = new System.IO.MemoryStream(buffer, offset + pos, (int)Size, true))
                        {
                            using (var bw = new System.IO.BinaryWriter(ms))
                            {
                                bw.Write(PlayerIndex); pos++;
                                bw.Write((byte)ResultCode); pos++;
                            }
                        }
                    }

                }
            }

            // Because a reply body is always 2 bytes, the result is either the header size or the
            // header size plus 2.
            return pos;
        }
    }

}
