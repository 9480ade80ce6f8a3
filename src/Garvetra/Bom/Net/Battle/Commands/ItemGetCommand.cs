/*
 * Carries one battle item-get exchange in three wire forms, chosen by the header's command value.
 * The request's body is just the item. The response and the notification share one body: a player
 * index byte, a result byte, the item and then the player record. Size, Deserialize and Serialize
 * each branch on Header.Command, so the header must hold the command before Size is read or
 * Serialize is called; SetRequestValues does that for the request. Deserialize clears every output
 * field before reading, so a buffer rejected early leaves defaults rather than values from an
 * earlier parse.
 */
namespace Garvetra.Bom.Net.Battle.Commands
{
    using Garvetra.Absoc;

    /// <summary>
    /// 個チュル入手要求／通知コマンド
    /// </summary>
    public class ItemGetCommand : SocketCommand
    {
        /// <summary>
        /// Aliases for the command codes this class handles; every branch below compares
        /// Header.Command against the same Command values.
        /// </summary>
        public const uint REQUEST = Command.BATTLE_ITEM_GET_REQ;
        public const uint RESPONSE = Command.BATTLE_ITEM_GET_RES;
        public const uint PUBLISH = Command.BATTLE_ITEM_GET_NTC;

        /// <summary>コンストラクタ</summary>
        public ItemGetCommand()
        {
            // -1 and FAILED are the placeholder values until a response or notification is parsed.
            // Item and Player are allocated only here and are afterwards refilled in place by
            // Reset and Deserialize.
            this.PlayerIndex = -1;
            this.Result = ResultCode.FAILED;
            this.Item = new BattleItem();
            this.Player = new BattlePlayer();
        }

        /// <summary>プレイヤーのインデックス</summary>
        public sbyte PlayerIndex { get; private set; }
        /// <summary>コミュニケーション結果</summary>
        public ResultCode Result { get; private set; }
        /// <summary>個チュル</summary>
        public BattleItem Item { get; private set; }
        /// <summary>プレイヤー情報</summary>
        public BattlePlayer Player { get; private set; }

        /// <summary>データサイズ</summary>
        public override uint Size
        {
            get
            {
                // Counts body bytes only, not the header; a command that matches no branch yields
                // 0.
                uint size = 0;

                if (this.Header.Command == Command.BATTLE_ITEM_GET_REQ)
                {
                    size = this.Item.Size;
                }
                else if (this.Header.Command == Command.BATTLE_ITEM_GET_RES)
                {
                    // The 2 covers the player index byte and the result byte. For example, an
                    // Item.Size of 10 and a Player.Size of 24 give a body of 2 + 10 + 24 = 36
                    // bytes.
                    size = 2 + this.Item.Size + this.Player.Size;
                }
                else if (this.Header.Command == Command.BATTLE_ITEM_GET_NTC)
                {
                    size = 2 + this.Item.Size + this.Player.Size;
                }

                return size;
            }
        }

        /// <summary>送信パラメータのセット</summary>
        /// <param name="target">対象個チュル</param>
        public void SetRequestValues(BattleItem target)
        {
            // Reset runs first and then the command is stamped; Size and Serialize both read this
            // command, so it must be set before either is used.
            Header.Reset();
            Header.Command = Command.BATTLE_ITEM_GET_REQ;
            // マスターの設定
            Item.Reset(target);
        }

        /// <summary>コマンドを逆直列化する</summary>
        /// <param name="buffer">通信バッファ</param>
        /// <param name="offset">受信開始オフセット</param>
        /// <param name="length">受信バッファブロックの長さ</param>
        /// <returns>解析したバッファのサイズ ※０より小さい場合はエラー</returns>
        public override int Deserialize(byte[] buffer, int offset, int length)
        {
            // Every output field is cleared up front, so any early exit below returns with
            // defaults rather than values from a previous parse.
            Header.Reset();

            Result = ResultCode.FAILED;
            PlayerIndex = -1;
            Item.Reset();
            Player.Reset();

            // pos counts the bytes consumed from offset. length is compared against offset + pos,
            // so it is treated as the end index of valid data in buffer, not as a count starting
            // at offset.
            int pos = 0;
            // 最低限のヘッダサイズをチェックでコマンドの先頭を見つける
            if (length - (offset + pos) >= Consts.SIZE_OF_HEADER)
            {
                pos += Header.Deserialize(buffer, offset + pos, length);
                // A non-positive header result means the header itself could not be read, and the
                // body is skipped.
                if (pos > 0)
                {
                    // 受信したバッファサイズが残りのデータサイズ以下なのでエラー
                    if (length - (offset + pos) >= Header.DataSize)
                    {
                        // The request body is the item alone; the response and notification below
                        // read the same layout in the same order.
                        if (Header.Command == Command.BATTLE_ITEM_GET_REQ)
                        {
                            pos += Item.Deserialize(buffer, offset + pos, length);
                        }
                        else if (Header.Command == Command.BATTLE_ITEM_GET_RES)
                        {
                            // A two-byte read-only window over the buffer limits the reader to the
                            // index and result bytes. The stream keeps its own position, so pos is
                            // advanced by hand after each read.
                            using (var ms = new System.IO.MemoryStream(buffer, offset + pos, 2, false))
                            {
                                using (var bw = new System.IO.BinaryReader(ms))
                                {
                                    PlayerIndex = bw.ReadSByte(); pos++;
                                    // Enum.ToObject accepts any byte, so a value not defined in
                                    // ResultCode still lands in Result without a check.
                                    Result = (ResultCode)System.Enum.ToObject(typeof(ResultCode), bw.ReadByte()); pos++;
                                }
                            }
                            // Item and then Player follow directly; each Deserialize call returns
                            // how many bytes it took, and that count moves pos forward.
                            pos += Item.Deserialize(buffer, offset + pos, length);
                            pos += Player.Deserialize(buffer, offset + pos, length);
                        }
                        else if (Header.Command == Command.BATTLE_ITEM_GET_NTC)
                        {
                            using (var ms = new System.IO.MemoryStream(buffer, offset + pos, 2, false))
                            {
                                using (var bw = new System.IO.BinaryReader(ms))
                                {
                                    PlayerIndex = bw.ReadSByte(); pos++;
                                    Result = (ResultCode)System.Enum.ToObject(typeof(ResultCode), bw.ReadByte()); pos++;
                                }
                            }
                            pos += Item.Deserialize(buffer, offset + pos, length);
                            pos += Player.Deserialize(buffer, offset + pos, length);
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

            // Each failure path resets the header, so the final check returns 0 unless a positive
            // command survived. On success it returns the header bytes plus the body bytes.
            return Header.Command > 0 ? pos : 0;
        }

        /// <summary>コマンドを直列化する</summary>
        /// <param name="buffer">通信バッファ</param>
        /// <param name="offset">直列化データの書き込み開始オフセット</param>
        /// <returns>直列化したバッファのサイズ</returns>
        public override int Serialize(byte[] buffer, int offset)
        {
            // Returns the header bytes plus the body bytes written. When the body does not fit
            // after the header, only the header's count is returned.
            int pos = 0;
            // バッファに書き込む
            if ((buffer.Length - (offset + pos)) >= Consts.SIZE_OF_HEADER)
            {
                pos += this.Header.Serialize(buffer, offset + pos);

                // バッファに送信データが収まらない
                if ((buffer.Length - (offset + pos)) >= Size)
                {
                    // The branch order and field order mirror Deserialize, which keeps both sides
                    // reading the same byte layout.
                    if (this.Header.Command == Command.BATTLE_ITEM_GET_REQ)
                    {
                        pos += this.Item.Serialize(buffer, offset + pos);
                    }
                    else if (this.Header.Command == Command.BATTLE_ITEM_GET_RES)
                    {
                        using (var ms = new System.IO.MemoryStream(buffer, offset + pos, 2, true))
                        {
                            using (var bw = new System.IO.BinaryWriter(ms))
                            {
                                // Write(sbyte) emits one byte and the result is narrowed to one
                                // byte, which fills the two-byte window exactly.
                                bw.Write(PlayerIndex); pos++;
                                bw.Write((byte)Result); pos++;
                            }
                        }

                        pos += Item.Serialize(buffer, offset + pos);
                        pos += Player.Serialize(buffer, offset + pos);
                    }
                    else if (this.Header.Command == Command.BATTLE_ITEM_GET_NTC)
                    {
                        using (var ms = new System.IO.MemoryStream(buffer, offset + pos, 2, true))
                        {
                            using (var bw = new System.IO.BinaryWriter(ms))
                            {
                                bw.Write(PlayerIndex); pos++;
                                bw.Write((byte)Result); pos++;
                            }
                        }

                        pos += Item.Serialize(buffer, offset + pos);
                        pos += Player.Serialize(buffer, offset + pos);
                    }
                }
            }

            return pos;
        }
    }
}
