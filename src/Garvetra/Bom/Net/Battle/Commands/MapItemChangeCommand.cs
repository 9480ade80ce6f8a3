/*
 * Carries a change to an item on the battle field. The publish form's body is the item alone, and
 * the notification puts a one-byte player index in front of it. SetPublishValues stamps the
 * publish command and loads the target into the owned Item. Size, Serialize and Deserialize choose
 * the layout from Header.Command.
 */
namespace Garvetra.Bom.Net.Battle.Commands
{
    using Garvetra.Absoc;

    /// <summary>
    /// フィールドアイテム変更通知コマンド
    /// </summary>
    public class MapItemChangeCommand : SocketCommand
    {
        public const uint REQUEST = Command.BATTLE_MAP_ITEM_CHANGE_PUB;
        public const uint PUBLISH = Command.BATTLE_MAP_ITEM_CHANGE_NTC;

        /// <summary>プレイヤーのインデックス</summary>
        public sbyte PlayerIndex { get; private set; }
        /// <summary>対象個チュル</summary>
        public BattleItem Item { get; private set; }

        /// <summary>コンストラクタ</summary>
        public MapItemChangeCommand()
        {
            // -1 stays in PlayerIndex until a notification is parsed; Item is allocated only here
            // and reused.
            PlayerIndex = -1;
            Item = new BattleItem();
        }

        /// <summary>データサイズ</summary>
        public override uint Size
        {
            get
            {
                uint size = 0;

                if (Header.Command == Command.BATTLE_MAP_ITEM_CHANGE_PUB)
                {
                    // Example: with an Item.Size of 12, the publish body is 12 bytes and the
                    // notification body is 13.
                    size = Item.Size;
                }
                else if (Header.Command == Command.BATTLE_MAP_ITEM_CHANGE_NTC)
                {
                    size = 1 + Item.Size; // PlayerIndex
                }

                return size;
            }
        }

        /// <summary>送信パラメータのセット</summary>
        /// <param name="target">対象個チュル</param>
        public void SetPublishValues(BattleItem target)
        {
            Header.Reset();
            Header.Command = Command.BATTLE_MAP_ITEM_CHANGE_PUB;

            // Item is not replaced; Reset is called on the owned object with target.
            this.Item.Reset(target);
        }

        /// <summary>コマンドを逆直列化する</summary>
        /// <param name="buffer">通信バッファ</param>
        /// <param name="offset">受信開始オフセット</param>
        /// <param name="length">受信バッファブロックの長さ</param>
        /// <returns>解析したバッファのサイズ ※０より小さい場合はエラー</returns>
        public override int Deserialize(byte[] buffer, int offset, int length)
        {
            // The header, index and item are cleared first, so a rejected buffer leaves -1 and a
            // reset item.
            Header.Reset();

            PlayerIndex = -1;
            Item.Reset();

            int pos = 0;
            // 最低限のヘッダサイズをチェックでコマンドの先頭を見つける
            if (length - (offset + pos) >= Consts.SIZE_OF_HEADER)
            {
                pos += Header.Deserialize(buffer, offset + pos, length);
                if (pos > 0)
                {
                    // 受信したバッファサイズが残りのデータサイズ以下なのでエラー
                    if (length - (offset + pos) >= Header.DataSize)
                    {
                        if (Header.Command == Command.BATTLE_MAP_ITEM_CHANGE_PUB)
                        {
                            pos += Item.Deserialize(buffer, offset + pos, length);
                        }
                        else if (Header.Command == Command.BATTLE_MAP_ITEM_CHANGE_NTC)
                        {
                            // A one-byte window holds only the player index; the item that follows
                            // is read by its own Deserialize.
                            using (var ms = new System.IO.MemoryStream(buffer, offset + pos, 1, false))
                            {
                                using (var bw = new System.IO.BinaryReader(ms))
                                {
                                    PlayerIndex = bw.ReadSByte(); pos++;
                                }
                            }
                            pos += Item.Deserialize(buffer, offset + pos, length);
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

            // Returns 0 after any header reset; otherwise it returns the header bytes plus the
            // index byte, if any, and the item bytes.
            return Header.Command > 0 ? pos : 0;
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
                    if (Header.Command == Command.BATTLE_MAP_ITEM_CHANGE_PUB)
                    {
                        pos += Item.Serialize(buffer, offset + pos);
                    }
                    else if (Header.Command == Command.BATTLE_MAP_ITEM_CHANGE_NTC)
                    {
                        // The index byte goes first so the layout matches the notification read in
                        // Deserialize.
                        using (var ms = new System.IO.MemoryStream(buffer, offset + pos, 1, true))
                        {
                            using (var bw = new System.IO.BinaryWriter(ms))
                            {
                                bw.Write(PlayerIndex); pos++;
                            }
                        }
                        pos += Item.Serialize(buffer, offset + pos);
                    }
                }
            }

            // Only the header's count is returned for an unknown command or a body that does not
            // fit.
            return pos;
        }
    }
}
