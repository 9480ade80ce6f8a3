/*
 * Carries a throw of one or more items by one player, using one body layout for both the publish
 * and the notification forms. The body is a player index byte and a count byte, then every item,
 * then every throw position, then every landing position; only the notification appends the player
 * record. The three lists are parallel and share the one count, so SetPublishValues copies them
 * only when all three are non-null and of equal length. Size, Serialize and Deserialize all branch
 * on Header.Command, which must be set before Size is read.
 */
namespace Garvetra.Bom.Net.Battle.Commands
{
    using Garvetra.Absoc;
    using System.Collections.Generic;

    /// <summary>
    /// 個チュル投げ通知コマンド
    /// </summary>
    public class ItemThrowCommand : SocketCommand
    {
        public const uint REQUEST = Command.BATTLE_ITEM_THROW_PUB;
        public const uint PUBLISH = Command.BATTLE_ITEM_THROW_NTC;

        /// <summary>プレイヤーのインデックス</summary>
        public sbyte PlayerIndex { get; private set; }
        /// <summary>対象個チュル一覧</summary>
        public List<BattleItem> TargetItems { get; private set; }
        /// <summary>投げた個チュルの座標一覧</summary>
        public List<CellPosition> ThrowPositions { get; private set; }
        /// <summary>投げた個チュルの着弾座標一覧</summary>
        public List<CellPosition> LandPositions { get; private set; }
        /// <summary>プレイヤー情報</summary>
        public BattlePlayer Player { get; private set; }

        /// <summary>コンストラクタ</summary>
        public ItemThrowCommand()
        {
            // The lists are created only here and are afterwards cleared and refilled in place, so
            // a list reference taken from these properties sees later parses.
            PlayerIndex = -1;
            TargetItems = new List<BattleItem>();
            ThrowPositions = new List<CellPosition>();
            LandPositions = new List<CellPosition>();
            Player = new BattlePlayer();
        }

        /// <summary>データサイズ</summary>
        public override uint Size
        {
            get
            {
                uint size = 0;
                // One byte each for the player index and the shared item count; the count is not
                // repeated for the two position lists.
                size += 1;  // PlayerIndex
                size += 1;  // TargetItems.Count
                // Example: two items of Size 10 and positions of Size 2 give 2 + 20 + 4 + 4 = 30
                // bytes, plus Player.Size for the notification.
                foreach (var item in TargetItems)
                {
                    size += item.Size;
                }
                foreach (var position in ThrowPositions)
                {
                    size += position.Size;
                }
                foreach (var position in LandPositions)
                {
                    size += position.Size;
                }

                if (Header.Command == Command.BATTLE_ITEM_THROW_NTC)
                {
                    size += Player.Size;
                }

                return size;
            }
        }

        /// <summary>送信パラメータのセット</summary>
        /// <param name="player_index">プレイヤーインデックス</param>
        /// <param name="target_items">対象個チュル一覧</param>
        /// <param name="throw_positions">発射座標一覧</param>
        /// <param name="land_positions">着弾座標一覧</param>
        public void SetPublishValues(sbyte player_index, List<BattleItem> target_items, List<CellPosition> throw_positions, List<CellPosition> land_positions)
        {
            Header.Reset();
            Header.Command = Command.BATTLE_ITEM_THROW_PUB;

            // PlayerIndex and the header are set even when the lists are rejected; in that case
            // the lists keep whatever they held before.
            PlayerIndex = player_index;
            // All three lists share one count on the wire, so lists of differing lengths cannot be
            // encoded and are not copied.
            if ((target_items != null) && (throw_positions != null) && (land_positions != null) && (target_items.Count == throw_positions.Count) && (target_items.Count == land_positions.Count))
            {
                TargetItems.Clear();
                // AddRange copies the elements into this object's own lists, so later adds or
                // removes on the caller's lists do not change them.
                TargetItems.AddRange(target_items);
                ThrowPositions.Clear();
                ThrowPositions.AddRange(throw_positions);
                LandPositions.Clear();
                LandPositions.AddRange(land_positions);
            }
        }

        /// <summary>コマンドを逆直列化する</summary>
        /// <param name="buffer">通信バッファ</param>
        /// <param name="offset">受信開始オフセット</param>
        /// <param name="length">受信バッファブロックの長さ</param>
        /// <returns>解析したバッファのサイズ ※０より小さい場合はエラー</returns>
        public override int Deserialize(byte[] buffer, int offset, int length)
        {
            // The header and all three lists are cleared before parsing, so an early exit leaves
            // the lists empty.
            Header.Reset();

            PlayerIndex = -1;
            TargetItems.Clear();
            ThrowPositions.Clear();
            LandPositions.Clear();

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
                        if (Header.Command == Command.BATTLE_ITEM_THROW_PUB || Header.Command == Command.BATTLE_ITEM_THROW_NTC)
                        {
                            // targetCount is read once and drives all three loops, so each list
                            // ends with the same number of entries.
                            byte targetCount = 0;
                            using (var ms = new System.IO.MemoryStream(buffer, offset + pos, 2, false))
                            {
                                using (var bw = new System.IO.BinaryReader(ms))
                                {
                                    PlayerIndex = bw.ReadSByte(); pos++;
                                    targetCount = bw.ReadByte(); pos++;
                                }
                            }
                            // The items come first as one block, then the throw positions, then
                            // the land positions. Reading them interleaved would misalign every
                            // field after the first item.
                            for (byte i = 0; i < targetCount; i++)
                            {
                                var item = new BattleItem();
                                pos += item.Deserialize(buffer, offset + pos, length);
                                TargetItems.Add(item);
                            }
                            for (byte i = 0; i < targetCount; i++)
                            {
                                var pos2 = new CellPosition();
                                pos += pos2.Deserialize(buffer, offset + pos, length);
                                ThrowPositions.Add(pos2);
                            }
                            for (byte i = 0; i < targetCount; i++)
                            {
                                var pos2 = new CellPosition();
                                pos += pos2.Deserialize(buffer, offset + pos, length);
                                LandPositions.Add(pos2);
                            }

                            // Only the notification carries the trailing player record; a publish
                            // ends after the land positions.
                            if (Header.Command == Command.BATTLE_ITEM_THROW_NTC)
                            {
                                pos += Player.Deserialize(buffer, offset + pos, length);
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

            // A reset header makes this return 0; otherwise it returns the header plus all list
            // entries consumed.
            return Header.Command > 0 ? pos : 0;
        }

        /// <summary>コマンドを直列化する</summary>
        /// <param name="buffer">通信バッファ</param>
        /// <param name="offset">直列化データの書き込み開始オフセット</param>
        /// <returns>直列化したバッファのサイズ</returns>
        public override int Serialize(byte[] buffer, int offset)
        {
            // Returns the bytes written: the header alone if the body does not fit after it, or
            // the header plus the full body otherwise.
            int pos = 0;
            // バッファに書き込む
            if ((buffer.Length - (offset + pos)) >= Consts.SIZE_OF_HEADER)
            {
                pos += this.Header.Serialize(buffer, offset + pos);

                // バッファに送信データが収まらない
                if ((buffer.Length - (offset + pos)) >= Size)
                {
                    if (Header.Command == Command.BATTLE_ITEM_THROW_PUB || Header.Command == Command.BATTLE_ITEM_THROW_NTC)
                    {
                        using (var ms = new System.IO.MemoryStream(buffer, offset + pos, 2, true))
                        {
                            using (var bw = new System.IO.BinaryWriter(ms))
                            {
                                bw.Write(PlayerIndex); pos++;
                                // The count field is a single byte, so this format carries at most
                                // 255 entries per list.
                                bw.Write((byte)TargetItems.Count); pos++;
                            }
                        }
                        // The entries are written in list order, which Deserialize relies on to
                        // pair each item with the throw and land positions at the same index.
                        foreach (var item in TargetItems)
                        {
                            pos += item.Serialize(buffer, offset + pos);
                        }
                        foreach (var position in ThrowPositions)
                        {
                            pos += position.Serialize(buffer, offset + pos);
                        }
                        foreach (var position in LandPositions)
                        {
                            pos += position.Serialize(buffer, offset + pos);
                        }

                        if (Header.Command == Command.BATTLE_ITEM_THROW_NTC)
                        {
                            pos += Player.Serialize(buffer, offset + pos);
                        }
                    }
                }
            }

            // For an unknown command only the header's bytes are counted.
            return pos;
        }
    }
}
