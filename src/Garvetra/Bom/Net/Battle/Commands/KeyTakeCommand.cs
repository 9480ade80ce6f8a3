/*
 * Carries a key being taken from one player by another. The publish form's body is just the two
 * player index bytes. The notification's body is the full record of the player who lost the key,
 * followed by the record of the player who took it, with no separate index bytes. SetPublishValues
 * prepares the publish form, and Size, Serialize and Deserialize each pick the layout from
 * Header.Command.
 */
namespace Garvetra.Bom.Net.Battle.Commands
{
    using Garvetra.Absoc;

    /// <summary>
    /// 鍵奪取通知コマンド
    /// </summary>
    public class KeyTakeCommand : SocketCommand
    {
        public const uint REQUEST = Command.BATTLE_KEY_TAKE_PUB;
        public const uint PUBLISH = Command.BATTLE_KEY_TAKE_NTC;

        /// <summary>対象プレイヤーのインデックス</summary>
        public sbyte FromPlayerIndex { get; private set; }
        /// <summary>鍵を取得したプレイヤーのインデックス</summary>
        public sbyte ToPlayerIndex { get; private set; }
        /// <summary>対象プレイヤー情報</summary>
        public BattlePlayer FromPlayer { get; private set; }
        /// <summary>奪取プレイヤー情報</summary>
        public BattlePlayer ToPlayer { get; private set; }

        /// <summary>コンストラクタ</summary>
        public KeyTakeCommand()
        {
            // -1 marks an index that is not yet set. Both player records are allocated only here
            // and are refilled in place.
            FromPlayerIndex = -1;
            ToPlayerIndex = -1;
            FromPlayer = new BattlePlayer();
            ToPlayer = new BattlePlayer();
        }

        /// <summary>データサイズ</summary>
        public override uint Size
        {
            get
            {
                uint size = 0;

                if (Header.Command == Command.BATTLE_KEY_TAKE_PUB)
                {
                    // Two one-byte indices; for from 0 and to 2, the body is exactly those 2 bytes
                    // after the header.
                    size = 1 + 1;       // FromPlayerIndex, ToPlayerIndex
                }
                else if (Header.Command == Command.BATTLE_KEY_TAKE_NTC)
                {
                    // The notification size is the sum of both records, in the same From-then-To
                    // order used on the wire.
                    size += FromPlayer.Size;
                    size += ToPlayer.Size;
                }

                return size;
            }
        }

        /// <summary>送信パラメータのセット</summary>
        /// <param name="from">鍵を取られたプレイヤーのインデックス</param>
        /// <param name="to">鍵を奪い取ったプレイヤーのインデックス</param>
        public void SetPublishValues(sbyte from, sbyte to)
        {
            Header.Reset();
            // Setting the command here is what makes Size return 2 when Serialize runs.
            Header.Command = Command.BATTLE_KEY_TAKE_PUB;

            FromPlayerIndex = from;
            ToPlayerIndex = to;
        }

        /// <summary>コマンドを逆直列化する</summary>
        /// <param name="buffer">通信バッファ</param>
        /// <param name="offset">受信開始オフセット</param>
        /// <param name="length">受信バッファブロックの長さ</param>
        /// <returns>解析したバッファのサイズ ※０より小さい場合はエラー</returns>
        public override int Deserialize(byte[] buffer, int offset, int length)
        {
            int pos = 0;
            // These are cleared before anything is read, so a rejected buffer leaves -1 indices
            // and reset records.
            FromPlayerIndex = -1;
            ToPlayerIndex = -1;
            FromPlayer.Reset();
            ToPlayer.Reset();

            // 最低限のヘッダサイズをチェックでコマンドの先頭を見つける
            if (length - (offset + pos) >= Consts.SIZE_OF_HEADER)
            {
                pos += Header.Deserialize(buffer, offset + pos, length);
                if (pos > 0)
                {
                    // 受信したバッファサイズが残りのデータサイズ以下なのでエラー
                    if (length - (offset + pos) >= Header.DataSize)
                    {
                        if (Header.Command == Command.BATTLE_KEY_TAKE_PUB)
                        {
                            using (var ms = new System.IO.MemoryStream(buffer, offset + pos, 2, false))
                            {
                                using (var bw = new System.IO.BinaryReader(ms))
                                {
                                    FromPlayerIndex = bw.ReadSByte(); pos++;
                                    // The first byte is FromPlayerIndex and the second is
                                    // ToPlayerIndex, in the same order Serialize writes them.
                                    ToPlayerIndex = bw.ReadSByte(); pos++;
                                }
                            }
                        }
                        else if (Header.Command == Command.BATTLE_KEY_TAKE_NTC)
                        {
                            // This form carries no index bytes; only the two records are read, so
                            // FromPlayerIndex and ToPlayerIndex stay at -1.
                            pos += FromPlayer.Deserialize(buffer, offset + pos, length);
                            pos += ToPlayer.Deserialize(buffer, offset + pos, length);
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

            // Any header reset above turns the result into 0; otherwise it returns the header
            // bytes plus the body bytes.
            return Header.Command > 0 ? pos : 0;
        }

        /// <summary>コマンドを直列化する</summary>
        /// <param name="buffer">通信バッファ</param>
        /// <param name="offset">直列化データの書き込み開始オフセット</param>
        /// <returns>直列化したバッファのサイズ</returns>
        public override int Serialize(byte[] buffer, int offset)
        {
            // Returns the header bytes plus the body bytes written, or just the header bytes if
            // the body does not fit.
            int pos = 0;
            // バッファに書き込む
            if ((buffer.Length - (offset + pos)) >= Consts.SIZE_OF_HEADER)
            {
                pos += this.Header.Serialize(buffer, offset + pos);

                // バッファに送信データが収まらない
                if ((buffer.Length - (offset + pos)) >= Size)
                {
                    if (Header.Command == Command.BATTLE_KEY_TAKE_PUB)
                    {
                        using (var ms = new System.IO.MemoryStream(buffer, offset + pos, 2, true))
                        {
                            using (var bw = new System.IO.BinaryWriter(ms))
                            {
                                bw.Write(FromPlayerIndex); pos++;
                                bw.Write(ToPlayerIndex); pos++;
                            }
                        }
                    }
                    else if (Header.Command == Command.BATTLE_KEY_TAKE_NTC)
                    {
                        // The records are written From then To, which Deserialize reads back in
                        // the same order.
                        pos += FromPlayer.Serialize(buffer, offset + pos);
                        pos += ToPlayer.Serialize(buffer, offset + pos);
                    }
                }
            }

            return pos;
        }
    }
}
