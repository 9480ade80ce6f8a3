/*
 * Carries a player's change of pressed movement keys together with the character's position, cell
 * position and facing direction. The publish body is a key byte followed by the three position
 * records, and the notification puts a player index byte before the key byte. PlayerIndex comes
 * from the constructor for the publish form and is overwritten only when a notification is parsed.
 * Size, Serialize and Deserialize branch on Header.Command, which SetPublishValues sets.
 */
namespace Garvetra.Bom.Net.Battle.Commands
{
    using Garvetra.Absoc;

    /// <summary>
    /// 移動キー変更通知コマンド
    /// </summary>
    public class MoveKeyChangeCommand : SocketCommand
    {
        public const uint REQUEST = Command.BATTLE_MOVE_KEY_CHANGE_PUB;
        public const uint PUBLISH = Command.BATTLE_MOVE_KEY_CHANGE_NTC;

        /// <summary>プレイヤーのインデックス</summary>
        public sbyte PlayerIndex { get; private set; }
        /// <summary>押下キー情報</summary>
        public MoveKeys Keys { get; set; }
        /// <summary>キャラクター座標</summary>
        public CharacterPosition Position { get; private set; }
        /// <summary>キャラクター座標</summary>
        public CellPosition CellPosition { get; private set; }
        /// <summary>進行方向</summary>
        public Direction Direction { get; private set; }

        /// <summary>コンストラクタ</summary>
        public MoveKeyChangeCommand(sbyte playerIndex = 0)
        {
            // The nested records are allocated only here and are then filled by field assignment
            // or by Deserialize; playerIndex defaults to 0 when the caller does not supply it.
            this.Position = new CharacterPosition();
            this.CellPosition = new CellPosition();
            this.Direction = new Direction();
            this.PlayerIndex = playerIndex;
        }

        /// <summary>データサイズ</summary>
        public override uint Size
        {
            get
            {
                uint size = 0;

                if (this.Header.Command == Command.BATTLE_MOVE_KEY_CHANGE_PUB)
                {
                    // The 1 is the key byte, and the notification's 2 adds the player index.
                    // Example: with a Position.Size of 8, a CellPosition.Size of 2 and a
                    // Direction.Size of 8, the publish body is 19 bytes and the notification body
                    // is 20.
                    size = 1 + this.Position.Size + this.CellPosition.Size + this.Direction.Size;
                }
                else if (this.Header.Command == Command.BATTLE_MOVE_KEY_CHANGE_NTC)
                {
                    size = 2 + this.Position.Size + this.CellPosition.Size + this.Direction.Size;
                }

                return size;
            }
        }

        /// <summary>送信パラメータのセット</summary>
        /// <param name="keys">押下キー情報</param>
        public void SetPublishValues(MoveKeys keys, float px, float py, sbyte cx, sbyte cy, float dx, float dy)
        {
            // Size and Serialize read this command, so it must be set before either runs.
            this.Header.Command = Command.BATTLE_MOVE_KEY_CHANGE_PUB;
            this.Keys = keys;
            this.Position.X = px;
            this.Position.Y = py;
            // Cell coordinates are sbyte, so they span -128 to 127, while the position and
            // direction are floats.
            this.CellPosition.X = cx;
            this.CellPosition.Y = cy;
            this.Direction.X = dx;
            this.Direction.Y = dy;
        }

        /// <summary>コマンドを逆直列化する</summary>
        /// <param name="buffer">通信バッファ</param>
        /// <param name="offset">受信開始オフセット</param>
        /// <param name="length">受信バッファブロックの長さ</param>
        /// <returns>解析したバッファのサイズ ※０より小さい場合はエラー</returns>
        public override int Deserialize(byte[] buffer, int offset, int length)
        {
            // Fields are not cleared before parsing, so on a rejected buffer they keep their
            // earlier values.
            int pos = 0;
            // 最低限のヘッダサイズをチェックでコマンドの先頭を見つける
            if (length - (offset + pos) >= Consts.SIZE_OF_HEADER)
            {
                pos += this.Header.Deserialize(buffer, offset + pos, length);
                // Once the header is read, Size reflects its command, and the body check below
                // uses that computed size.
                if (pos > 0)
                {
                    // 受信したバッファサイズが残りのデータサイズ以下なのでエラー
                    if (length - (offset + pos) >= this.Size)
                    {
                        if (this.Header.Command == Command.BATTLE_MOVE_KEY_CHANGE_PUB)
                        {
                            using (var ms = new System.IO.MemoryStream(buffer, offset + pos, 1, false))
                            {
                                using (var bw = new System.IO.BinaryReader(ms))
                                {
                                    // The publish form has no player index on the wire, so
                                    // PlayerIndex keeps its constructor value.
                                    this.Keys = (MoveKeys)System.Enum.ToObject(typeof(MoveKeys), bw.ReadByte()); pos++;
                                }
                            }
                            // Position, CellPosition and Direction follow in this fixed order in
                            // both forms, matching Serialize.
                            pos += this.Position.Deserialize(buffer, offset + pos, length);
                            pos += this.CellPosition.Deserialize(buffer, offset + pos, length);
                            pos += this.Direction.Deserialize(buffer, offset + pos, length);
                        }
                        else if (this.Header.Command == Command.BATTLE_MOVE_KEY_CHANGE_NTC)
                        {
                            using (var ms = new System.IO.MemoryStream(buffer, offset + pos, 2, false))
                            {
                                using (var bw = new System.IO.BinaryReader(ms))
                                {
                                    this.PlayerIndex = bw.ReadSByte(); pos++;
                                    // Enum.ToObject accepts any byte, so an undefined key value
                                    // still becomes a MoveKeys value.
                                    this.Keys = (MoveKeys)System.Enum.ToObject(typeof(MoveKeys), bw.ReadByte()); pos++;
                                }
                            }
                            pos += this.Position.Deserialize(buffer, offset + pos, length);
                            pos += this.CellPosition.Deserialize(buffer, offset + pos, length);
                            pos += this.Direction.Deserialize(buffer, offset + pos, length);
                        }
                        else
                        {
                            // 認識しないコマンドなのでヘッダをリセット
                            this.Header.Reset();
                        }
                    }
                    else
                    {
                        // データが不足してるのでエラー
                        this.Header.Reset();
                    }
                }
            }

            // Any header reset makes this return 0; otherwise it returns the header bytes plus the
            // body bytes.
            return this.Header.Command > 0 ? pos : 0;
        }

        /// <summary>コマンドを直列化する</summary>
        /// <param name="buffer">通信バッファ</param>
        /// <param name="offset">直列化データの書き込み開始オフセット</param>
        /// <returns>直列化したバッファのサイズ</returns>
        public override int Serialize(byte[] buffer, int offset)
        {
            // Returns the header bytes, plus the body bytes when the body fits after the header.
            int pos = 0;
            // バッファに書き込む
            if ((buffer.Length - (offset + pos)) >= Consts.SIZE_OF_HEADER)
            {
                pos += this.Header.Serialize(buffer, offset + pos);

                // バッファに送信データが収まらない
                if ((buffer.Length - (offset + pos)) >= Size)
                {
                    if (this.Header.Command == Command.BATTLE_MOVE_KEY_CHANGE_PUB)
                    {
                        using (var ms = new System.IO.MemoryStream(buffer, offset + pos, 1, true))
                        {
                            using (var bw = new System.IO.BinaryWriter(ms))
                            {
                                // Keys is cast to a single byte so it fits the one-byte window.
                                bw.Write((byte)this.Keys); pos++;
                            }
                        }
                        pos += this.Position.Serialize(buffer, offset + pos);
                        pos += this.CellPosition.Serialize(buffer, offset + pos);
                        pos += this.Direction.Serialize(buffer, offset + pos);
                    }
                    else if (this.Header.Command == Command.BATTLE_MOVE_KEY_CHANGE_NTC)
                    {
                        using (var ms = new System.IO.MemoryStream(buffer, offset + pos, 2, true))
                        {
                            using (var bw = new System.IO.BinaryWriter(ms))
                            {
                                // The index byte comes before the key byte here, which is the only
                                // layout difference from the publish form.
                                bw.Write(PlayerIndex); pos++;
                                bw.Write((byte)this.Keys); pos++;
                            }
                        }
                        pos += this.Position.Serialize(buffer, offset + pos);
                        pos += this.CellPosition.Serialize(buffer, offset + pos);
                        pos += this.Direction.Serialize(buffer, offset + pos);
                    }
                }
            }

            // For an unknown command, or for a body that does not fit, only the header's count is
            // returned.
            return pos;
        }
    }
}
