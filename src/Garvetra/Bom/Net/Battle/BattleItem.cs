/*
 * Represents one item on the bomb field and converts it to and from a binary record. The record is
 * a 7-byte block (ID, remove type, item type), then the Position cell, then a 23-byte block of
 * times and state values, then the throw and bounce start and end cells. Size, Serialize and
 * Deserialize list these parts in the same order and hand the cell parts to CellPosition. Reset
 * clears values or copies them into the existing CellPosition objects, which the constructor
 * creates once. Equality and hashing use only ID, matching its role as the dictionary key.
 */
using System;
using System.IO;

using Garvetra.Absoc;

namespace Garvetra.Bom.Net.Battle {

    /// <summary>
    /// BombFieldに配置されているアイテム本体
    /// Placeメッセージの payload
    /// </summary>
    public class BattleItem : IAbsocSerializable {

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BattleItem() {
            // All five positions are created here and afterwards only reset in place, so
            // references to them stay valid for the item's lifetime.
            this.Position = new CellPosition();
            this.ThrowFrom = new CellPosition();
            this.ThrowTo = new CellPosition();
            this.BoundFrom = new CellPosition();
            this.BoundTo = new CellPosition();
        }

        /// <summary>
        /// Item の ID（辞書のKEY目的のため、get以外必ず変更してください）
        /// </summary>
        public ushort ID {
            get;
            set;
        }

        /// <summary>
        /// アイテム除去したときのタイプ
        /// 0 : Bombによる爆発で除去
        /// 1 : ItemによるItem除去
        /// 2 : ゲーム終了で除去
        /// 100 : 現在は無い
        /// 255 : 初期値
        /// </summary>
        public byte RemoveType {
            get;
            set;
        }

        /// <summary>
        /// Item の 物体としての Type番号
        /// </summary>
        public uint ItemType {
            get;
            set;
        }

        /// <summary>
        /// Field上の座標
        /// </summary>
        public CellPosition Position {
            get;
            private set;
        }

        /// <summary>
        /// Gameから他プレイヤーが取得した後に設定
        /// </summary>
        public int GetTime {
            get;
            private set;
        }

        /// <summary>
        /// Game内で取得した後に設定
        /// ボムでも使用
        /// </summary>
        public int AddTime {
            get;
            set;
        }

        /// <summary>
        /// Game内で取得した後に設定
        /// ボムでも使用
        /// </summary>
        public int Value {
            get;
            set;
        }

        /// <summary>
        /// Game内で取得した後に設定
        /// </summary>
        public int Time {
            get;
            set;
        }

        /// <summary>
        /// 何かが起きると状態が変わる
        /// </summary>
        public ItemState State
        {
            get;
            private set;
        }

        /// <summary>
        /// 状態を変更したプレイヤーのインデックス ※取得した人が変更する前提で実装する
        /// </summary>
        public sbyte StateChangePlayer
        {
            get;
            private set;
        }

        /// <summary>
        /// 状態を変更された時間 値には設定時間が入っている
        /// </summary>
        public int StateChangeTime
        {
            get;
            private set;
        }

        /// <summary>
        /// 状態IDの値はマップに依存、また変化した事を判定する為に使用
        /// </summary>
        public byte StateID
        {
            get;
            private set;
        }

        /// <summary>
        /// 投擲開始位置
        /// </summary>
        public CellPosition ThrowFrom {
            get;
            private set;
        }

        /// <summary>
        /// 投擲終了位置
        /// </summary>
        public CellPosition ThrowTo {
            get;
            private set;
        }

        /// <summary>
        /// 跳ね返る開始位置
        /// </summary>
        public CellPosition BoundFrom {
            get;
            private set;
        }

        /// <summary>
        /// 跳ね返る終了位置
        /// </summary>
        public CellPosition BoundTo {
            get;
            private set;
        }

        /// <summary>
        /// 辞書のKEY自動取得
        /// </summary>
        public ushort DictionaryKey {
            // Returns ID unchanged, the value this item is keyed and compared by.
            get {
                return this.ID;
            }
        }

        /// <summary>
        /// Serialize後のバイナリデータのサイズ
        /// </summary>
        public uint Size {
            get {
                // The fixed fields add 2+1+4 = 7 bytes and 4×4+1+1+4+1 = 23 bytes, matching the
                // two literal windows below; the five cell sizes come from CellPosition itself.
                return sizeof(ushort) // ID
                       + sizeof(byte) // RemoveType
                       + sizeof(uint) // ItemType
                       + this.Position.Size
                       + sizeof(int) // GetTime
                       + sizeof(int) // AddTime
                       + sizeof(int) // Value
                       + sizeof(int) // Time
                       + sizeof(byte) // State
                       + sizeof(sbyte) // StateChangePlayer
                       + sizeof(int) // StateChangeTime
                       + sizeof(byte) // StateID
                       + this.ThrowFrom.Size
                       + this.ThrowTo.Size
                       + this.BoundFrom.Size
                       + this.BoundTo.Size;
            }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void Reset() {

            this.ID = 0;
            this.RemoveType = 0;
            this.ItemType = 0;
            // The CellPosition objects are reset in place rather than replaced; RemoveType above
            // is cleared to 0.
            this.Position.Reset();
            this.GetTime = 0;
            this.AddTime = 0;
            this.Value = 0;
            this.Time = 0;
            this.State = ItemState.NONE;
            this.StateChangePlayer = 0;
            this.StateChangeTime = 0;
            this.StateID = 0;
            this.ThrowFrom.Reset();
            this.ThrowTo.Reset();
            this.BoundFrom.Reset();
            this.BoundTo.Reset();
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void Reset(BattleItem src) {

            // src must be non-null; positions are copied through CellPosition.Reset, so this item
            // keeps its own position objects.
            this.ID = src.ID;
            this.RemoveType = src.RemoveType;
            this.ItemType = src.ItemType;
            this.Position.Reset(src.Position);
            this.GetTime = src.GetTime;
            this.AddTime = src.AddTime;
            this.Value = src.Value;
            this.Time = src.Time;
            this.State = src.State;
            this.StateChangePlayer = src.StateChangePlayer;
            this.StateChangeTime = src.StateChangeTime;
            this.StateID = src.StateID;
            this.ThrowFrom.Reset(src.ThrowFrom);
            this.ThrowTo.Reset(src.ThrowTo);
            this.BoundFrom.Reset(src.BoundFrom);
            this.BoundTo.Reset(src.BoundTo);
        }

        /// <summary>
        /// バイナリデータを使って初期化
        /// </summary>
        public int Deserialize(byte[] buffer, int offset, int length) {

            int ret = 0;

            // If fewer than Size bytes lie between offset and length, nothing is read and 0 is
            // returned; unlike SocketCommandHeader.Deserialize, the current values are then left
            // as they were.
            if(length - offset >= this.Size) {
                // A window of exactly 7 bytes: ushort ID, byte RemoveType and uint ItemType.
                using(MemoryStream ms = new MemoryStream(buffer, offset + ret, 7, false)) {
                    using(BinaryReader br = new BinaryReader(ms)) {
                        this.ID = br.ReadUInt16();
                        ret += sizeof(ushort);

                        this.RemoveType = br.ReadByte();
                        ret += sizeof(byte);

                        this.ItemType = br.ReadUInt32();
                        ret += sizeof(uint);
                    }
                }

                // Position reads itself starting right after the 7-byte block and returns how many
                // bytes it used, which moves ret forward.
                ret += this.Position.Deserialize(buffer, offset + ret, length);

                // A window of 23 bytes: four ints (16 bytes), the State byte, the
                // StateChangePlayer sbyte, the StateChangeTime int and the StateID byte.
                using(MemoryStream ms = new MemoryStream(buffer, offset + ret, 23, false)) {
                    using(BinaryReader br = new BinaryReader(ms)) {
                        this.GetTime = br.ReadInt32();
                        ret += sizeof(int);

                        this.AddTime = br.ReadInt32();
                        ret += sizeof(int);

                        this.Value = br.ReadInt32();
                        ret += sizeof(int);

                        this.Time = br.ReadInt32();
                        ret += sizeof(int);

                        // Any byte is accepted, so a value ItemState does not name still becomes
                        // an ItemState.
                        this.State = (ItemState)Enum.ToObject(typeof(ItemState), br.ReadByte());
                        ret += sizeof(byte);

                        this.StateChangePlayer = br.ReadSByte();
                        ret += sizeof(sbyte);

                        this.StateChangeTime = br.ReadInt32();
                        ret += sizeof(int);

                        this.StateID = br.ReadByte();
                        ret += sizeof(byte);
                    }
                }

                // The four cells follow in the order throw start, throw end, bounce start, bounce
                // end, and each call starts where the previous one ended.
                ret += this.ThrowFrom.Deserialize(buffer, offset + ret, length);
                ret += this.ThrowTo.Deserialize(buffer, offset + ret, length);
                ret += this.BoundFrom.Deserialize(buffer, offset + ret, length);
                ret += this.BoundTo.Deserialize(buffer, offset + ret, length);
            }

            // On success ret is the bytes consumed, which lets BattleInfo move on to the next
            // item.
            return ret;
        }

        /// <summary>
        /// シリアライズ
        /// </summary>
        public int Serialize(byte[] buffer, int offset) {

            int ret = 0;

            // Needs Size bytes free from offset to the end of buffer; otherwise nothing is written
            // and 0 is returned.
            if(buffer.Length - offset >= this.Size) {
                using(MemoryStream ms = new MemoryStream(buffer, offset + ret, 7, true)) {
                    using(BinaryWriter bw = new BinaryWriter(ms)) {
                        bw.Write(this.ID);
                        ret += sizeof(ushort);

                        bw.Write(this.RemoveType);
                        ret += sizeof(byte);

                        bw.Write(this.ItemType);
                        ret += sizeof(uint);
                    }
                }

                ret += this.Position.Serialize(buffer, offset + ret);

                using(MemoryStream ms = new MemoryStream(buffer, offset + ret, 23, true)) {
                    using(BinaryWriter bw = new BinaryWriter(ms)) {
                        bw.Write(this.GetTime);
                        ret += sizeof(int);

                        bw.Write(this.AddTime);
                        ret += sizeof(int);

                        bw.Write(this.Value);
                        ret += sizeof(int);

                        bw.Write(this.Time);
                        ret += sizeof(int);

                        // State goes out as one byte, matching the single byte Deserialize reads
                        // back.
                        bw.Write((byte)this.State);
                        ret += sizeof(byte);

                        bw.Write(this.StateChangePlayer);
                        ret += sizeof(sbyte);

                        bw.Write(this.StateChangeTime);
                        ret += sizeof(int);

                        bw.Write(this.StateID);
                        ret += sizeof(byte);
                    }
                }

                // This order must match Deserialize exactly, or every later field would be read
                // from the wrong bytes.
                ret += this.ThrowFrom.Serialize(buffer, offset + ret);
                ret += this.ThrowTo.Serialize(buffer, offset + ret);
                ret += this.BoundFrom.Serialize(buffer, offset + ret);
                ret += this.BoundTo.Serialize(buffer, offset + ret);
            }

            return ret;
        }

        /// <summary>
        /// オブジェクトが等しいかを判定
        /// IDが等しければ等値
        /// </summary>
        public override bool Equals(object obj) {
            // Anything that is not a BattleItem, null included, is unequal; two items with the
            // same ID are equal even when every other value differs.
            BattleItem cp = obj as BattleItem;

            if(cp != null) {
                return (cp.ID == this.ID);
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// IDから取得
        /// </summary>
        public override int GetHashCode() {
            // Hashes only ID, so it agrees with Equals and items work as dictionary and set
            // members.
            return this.ID.GetHashCode();
        }
    }
}
