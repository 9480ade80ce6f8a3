/*
 * Holds the state of one battle room: room and timing values, players, and the bombs, items and
 * soft blocks on the field. It converts that state to and from a binary record whose length
 * varies. The record starts with a 54-byte fixed block ending in the player count, followed by
 * each player. Next come a one-byte bomb count and the bombs, a one-byte item count and the items,
 * and a one-byte soft-block count and the soft blocks; Size, Serialize and Deserialize all follow
 * that order. Reset(src) merges another instance into this one and reuses existing child objects
 * where it can, while ResetEx replaces the collection contents wholesale. The constructor creates
 * the four collections, and afterwards they are only cleared or refilled.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Garvetra.Absoc;

namespace Garvetra.Bom.Net.Battle {

    /// <summary>
    /// バトル情報クラス
    /// ConnectToBattleRoom 応答の payload と
    /// RoomNotificationDelegate,EntrantNotificationDelegate,BattleNotificationDelegateの通知に公開
    /// </summary>
    public class BattleInfo : IAbsocSerializable {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BattleInfo() {
            // Bombs, Items and SoftBlocks are keyed by each entry's ID; Reset(src) and Deserialize
            // rely on the key matching that ID.
            this.Players = new List<BattlePlayer>();
            this.Bombs = new Dictionary<ushort, Bomb>();
            this.Items = new Dictionary<ushort, BattleItem>();
            this.SoftBlocks = new Dictionary<ushort, SoftBlock>();
            // 1 is the starting Level, and Reset restores this same value rather than 0.
            this.Level = 1;
        }

        /// <summary>
        /// ルームID
        /// </summary>
        public ulong RoomID {
            get;
            private set;
        }

        /// <summary>
        /// ルーム作成時のタイムスタンプ（申請数DString.dateTimeToStringで変換可）
        /// </summary>
        public long RoomCreateTime {
            get;
            private set;
        }

        /// <summary>
        /// ゲーム入室時のリクエストによって呼ばれたのか判定
        /// </summary>
        public BattleType BattleType {
            get;
            private set;
        }

        /// <summary>
        /// ゲーム終了時に更新
        /// </summary>
        public uint SyncID {
            get;
            private set;
        }

        /// <summary>
        /// バトルの状態
        /// </summary>
        public BattleSequence Sequence {
            get;
            private set;
        }

        /// <summary>
        /// バトルの状態の更新時間（申請数DString.dateTimeToStringで変換可）
        /// </summary>
        public long SequenceUpdateTime {
            get;
            private set;
        }

        /// <summary>
        /// バトル開始タイムスタンプ（申請数DString.dateTimeToStringで変換可）
        /// </summary>
        public long BattleStartTime {
            get;
            private set;
        }

        /// <summary>
        /// マップ遷移時間
        /// </summary>
        public int BattleLimitTime {
            get;
            private set;
        }

        /// <summary>
        /// ステージ番号
        /// </summary>
        public uint Map {
            get;
            private set;
        }

        /// <summary>
        /// ルール
        /// </summary>
        public sbyte Rule {
            get;
            private set;
        }

        /// <summary>
        /// ボムフィールド属性
        /// バトルルーム作成時のみ指定可能
        /// サーバ1.5.9200で指定可能
        /// </summary>
        public sbyte Level
        {
            get;
            private set;
        }

        /// <summary>
        /// プラチナボンバー
        /// </summary>
        public bool UseFireRadar {
            get;
            private set;
        }

        /// <summary>
        /// ゲームが始まる最大の待ち時間（ミリ秒）
        /// </summary>
        public int MaxConnectWaitTime {
            get;
            private set;
        }

        /// <summary>
        /// バトルの参加者
        /// </summary>
        public List<BattlePlayer> Players {
            get;
            private set;
        }

        /// <summary>
        /// BombField上のBomb
        /// </summary>
        public Dictionary<ushort, Bomb> Bombs {
            get;
            private set;
        }

        /// <summary>
        /// BombField上のItem
        /// </summary>
        public Dictionary<ushort, BattleItem> Items {
            get;
            private set;
        }

        /// <summary>
        /// BombField上のSoftBlock
        /// </summary>
        public Dictionary<ushort, SoftBlock> SoftBlocks
        {
            get;
            private set;
        }

        /// <summary>
        /// Serialize後のバイナリデータのサイズ
        /// </summary>
        public uint Size {
            get {
                // The fixed part is 8+8+1+4+1+8+8+4+4+1+1+1+4 = 53 bytes; the player count makes
                // it 54, the block Serialize and Deserialize use. The three other count bytes
                // bring an empty instance to 57.
                uint size = 0;

                // BattleInfo部分
                size += sizeof(ulong); // roomID
                size += sizeof(long); // roomCreateTime
                size += sizeof(byte); // battleType
                size += sizeof(uint); // syncId
                size += sizeof(byte); // battleSeq
                size += sizeof(long); // sequenceUpdateTime
                size += sizeof(long); // battleStartTime
                size += sizeof(int); // battleLimitTime
                size += sizeof(uint); // map
                size += sizeof(sbyte); // rule
                size += sizeof(sbyte); // level
                size += sizeof(bool); // fireRedar
                size += sizeof(int); // MaxConnectWaitTime
                size += sizeof(byte); //プレイヤー情報数（Serialize時に計算）

                // BattlePlayers部分
                if(this.Players != null) {

                    // Null entries are skipped here, so they add nothing to the total.
                    foreach(BattlePlayer p in this.Players) {
                        if(p != null) {
                            size += p.Size;
                        }
                    }
                }

                size += sizeof(byte); //ボム情報数（Serialize時に計算）

                // Bombs部分
                if(this.Bombs != null) {

                    foreach(Bomb b in this.Bombs.Values) {
                        if(b != null) {
                            size += b.Size;
                        }
                    }
                }

                size += sizeof(byte); //アイテム情報数（Serialize時に計算）

                // Items部分
                if(this.Items != null) {

                    foreach(BattleItem i in this.Items.Values) {
                        if(i != null) {
                            size += i.Size;
                        }
                    }
                }

                size += sizeof(byte); //ソフトブロック情報数（Serialize時に計算）

                // SoftBlocks部分
                if(this.SoftBlocks != null) {

                    foreach(SoftBlock b in this.SoftBlocks.Values) {
                        if(b != null) {
                            size += b.Size;
                        }
                    }
                }

                // For example, two players and one bomb give 57 + 2 × player Size + bomb Size.
                return size;
            }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void Reset() {

            this.RoomID = 0;
            this.RoomCreateTime = 0;
            this.BattleType = BattleType.EMPTY;
            this.SyncID = 0;
            this.Sequence = BattleSequence.EMPTY;
            this.SequenceUpdateTime = 0;
            this.BattleStartTime = 0;
            this.BattleLimitTime = 0;
            this.Map = 0;
            this.Rule = 0;
            this.Level = 1;
            this.UseFireRadar = false;
            this.MaxConnectWaitTime = 0;

            // The collections are emptied in place, so any other holder of these lists and
            // dictionaries sees the cleared state.
            this.Players.Clear();

            this.Bombs.Clear();

            this.Items.Clear();

            this.SoftBlocks.Clear();
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void Reset(BattleInfo src) {

            // src must be non-null, and so must its collections.
            this.RoomID = src.RoomID;
            this.RoomCreateTime = src.RoomCreateTime;
            this.BattleType = src.BattleType;
            this.SyncID = src.SyncID;
            this.Sequence = src.Sequence;
            this.SequenceUpdateTime = src.SequenceUpdateTime;
            this.BattleStartTime = src.BattleStartTime;
            this.BattleLimitTime = src.BattleLimitTime;
            this.Map = src.Map;
            this.Rule = src.Rule;
            this.Level = src.Level;
            this.UseFireRadar = src.UseFireRadar;
            this.MaxConnectWaitTime = src.MaxConnectWaitTime;

            // With equal counts, each existing BattlePlayer is overwritten in place by index, so
            // it stays the same object. Otherwise the list is refilled with src's own BattlePlayer
            // objects, which both instances then share.
            if(this.Players.Count == src.Players.Count) {

                for(int i = 0; i < src.Players.Count; i++) {
                    this.Players[i].Reset(src.Players[i]);
                }
            }
            else {
                // 使い回しが出来ない部分は丸ごと作り替える
                this.Players.Clear();
                this.Players.AddRange(src.Players);
            }

            // Bomb
            List<ushort> removeBombsKay = new List<ushort>();
            foreach(Bomb dst in this.Bombs.Values) {

                if(!src.Bombs.ContainsKey(dst.ID)) {
                    removeBombsKay.Add(dst.ID);
                }
            }

            foreach(ushort key in removeBombsKay) {
                this.Bombs.Remove(key);
            }

            // Bombs present in both are updated in place; new ones are added as src's own objects
            // and stay shared with src from then on.
            foreach(Bomb src_b in src.Bombs.Values) {

                if(this.Bombs.ContainsKey(src_b.ID)) {
                    this.Bombs[src_b.ID].Reset(src_b);
                }
                else {
                    this.Bombs.Add(src_b.ID, src_b);
                }
            }

            //Item
            List<ushort> removeItemsKay = new List<ushort>();
            foreach(BattleItem dst in this.Items.Values) {

                if(!src.Items.ContainsKey(dst.ID)) {
                    removeItemsKay.Add(dst.ID);
                }
            }

            foreach(ushort key in removeItemsKay) {
                this.Items.Remove(key);
            }

            foreach(BattleItem src_i in src.Items.Values) {

                if(this.Items.ContainsKey(src_i.ID)) {
                    this.Items[src_i.ID].Reset(src_i);
                }
                else {
                    this.Items.Add(src_i.ID, src_i);
                }
            }

            //SoftBlock
            List<ushort> removeSoftBlocksKay = new List<ushort>();

            foreach (SoftBlock softBlock in this.SoftBlocks.Values)
            {
                // Besides entries missing from src, any soft block with ID 0 (the only ushort
                // value below 1) is dropped. An ID-0 block in src is therefore re-added below as
                // src's object instead of being updated in place.
                if (!src.SoftBlocks.ContainsKey(softBlock.ID) || softBlock.ID <= 0)
                {
                    removeSoftBlocksKay.Add(softBlock.ID);
                }
            }

            foreach (ushort key in removeSoftBlocksKay) {
                this.SoftBlocks.Remove(key);
            }

            foreach (SoftBlock softBlock in src.SoftBlocks.Values)
            {
                if (this.SoftBlocks.ContainsKey(softBlock.ID))
                {
                    this.SoftBlocks[softBlock.ID].Reset(softBlock);
                }
                else
                {
                    this.SoftBlocks.Add(softBlock.ID, softBlock);
                }
            }
        }

        /// <summary>
        /// バトル降りる時のみ呼び出し
        /// 通常は使用しない
        /// </summary>
        public void ResetEx(BattleInfo src)
        {

            // Copies the same scalar values as Reset(src), then empties every collection and fills
            // it with src's objects, so no child object is reused and all children end up shared
            // with src.
            this.RoomID = src.RoomID;
            this.RoomCreateTime = src.RoomCreateTime;
            this.BattleType = src.BattleType;
            this.SyncID = src.SyncID;
            this.Sequence = src.Sequence;
            this.SequenceUpdateTime = src.SequenceUpdateTime;
            this.BattleStartTime = src.BattleStartTime;
            this.BattleLimitTime = src.BattleLimitTime;
            this.Map = src.Map;
            this.Rule = src.Rule;
            this.Level = src.Level;
            this.UseFireRadar = src.UseFireRadar;
            this.MaxConnectWaitTime = src.MaxConnectWaitTime;
            this.Players.Clear();
            this.Players.AddRange(src.Players);
            this.Bombs.Clear();
            // Keys are taken from src's dictionary as they are, not recomputed from each entry's
            // ID.
            foreach (KeyValuePair<ushort, Bomb> bomb in src.Bombs)
            {
                this.Bombs.Add(bomb.Key, bomb.Value);
            }
            this.Items.Clear();
            foreach (KeyValuePair<ushort, BattleItem> item in src.Items)
            {
                this.Items.Add(item.Key, item.Value);
            }
            this.SoftBlocks.Clear();
            foreach (KeyValuePair<ushort, SoftBlock> softBlock in src.SoftBlocks)
            {
                this.SoftBlocks.Add(softBlock.Key, softBlock.Value);
            }
        }

        /// <summary>
        /// バイナリデータを使って初期化
        /// </summary>
        public int Deserialize(byte[] buffer, int offset, int length) {

            int ret = 0;

            // The check uses the size of an empty BattleInfo (57 bytes), so it covers only the
            // fixed block and the four counts; each child's own Deserialize checks its part. If
            // fewer than 57 bytes lie between offset and length, nothing changes and 0 is
            // returned.
            if(length - offset >= new BattleInfo().Size) {

                byte bombCnt = 0;
                byte itemCnt = 0;
                byte playerCnt = 0;
                byte softBlockCnt = 0;

                // The literal 54 covers the fixed block up to and including the player count,
                // matching the sum in Size.
                using(MemoryStream ms = new MemoryStream(buffer, offset + ret, (int)54, false)) {
                    using(BinaryReader br = new BinaryReader(ms)) {
                        this.RoomID = br.ReadUInt64();
                        ret += sizeof(ulong);

                        this.RoomCreateTime = br.ReadInt64();
                        ret += sizeof(long);

                        // Enum.ToObject keeps any byte, so an undefined code becomes an unnamed
                        // BattleType value; the same holds for Sequence below.
                        this.BattleType = (BattleType)Enum.ToObject(typeof(BattleType), br.ReadByte());
                        ret += sizeof(byte);

                        this.SyncID = br.ReadUInt32();
                        ret += sizeof(uint);

                        this.Sequence = (BattleSequence)Enum.ToObject(typeof(BattleSequence), br.ReadByte());
                        ret += sizeof(byte);

                        this.SequenceUpdateTime = br.ReadInt64();
                        ret += sizeof(long);

                        this.BattleStartTime = br.ReadInt64();
                        ret += sizeof(long);

                        this.BattleLimitTime = br.ReadInt32();
                        ret += sizeof(int);

                        this.Map = br.ReadUInt32();
                        ret += sizeof(uint);

                        this.Rule = br.ReadSByte();
                        ret += sizeof(sbyte);

                        this.Level = br.ReadSByte();
                        ret += sizeof(sbyte);

                        this.UseFireRadar = br.ReadBoolean();
                        ret += sizeof(bool);

                        this.MaxConnectWaitTime = br.ReadInt32();
                        ret += sizeof(int);

                        playerCnt = br.ReadByte();
                        ret += sizeof(byte);
                    }
                }

                // The collections are cleared only after the fixed block has been read.
                this.Players.Clear();
                for(byte i = 0; i < playerCnt; i++) {
                    BattlePlayer player = new BattlePlayer();
                    // Each child returns the bytes it consumed, and ret advances by that amount so
                    // the next read starts right after it; every child gets the same length bound.
                    ret += player.Deserialize(buffer, offset + ret, length);
                    this.Players.Add(player);
                }

                // Each count sits in its own one-byte window at the current position.
                using(MemoryStream ms = new MemoryStream(buffer, offset + ret, (int)1, false)) {
                    using(BinaryReader br = new BinaryReader(ms)) {
                        bombCnt = br.ReadByte();
                        ret += sizeof(byte);
                    }
                }

                this.Bombs.Clear();
                for(byte i = 0; i < bombCnt; i++) {
                    Bomb bomb = new Bomb();
                    ret += bomb.Deserialize(buffer, offset + ret, length);
                    // Dictionary.Add throws ArgumentException if two bombs in the data share an
                    // ID; the same holds for items and soft blocks below.
                    this.Bombs.Add(bomb.ID, bomb);
                }

                using(MemoryStream ms = new MemoryStream(buffer, offset + ret, (int)1, false)) {
                    using(BinaryReader br = new BinaryReader(ms)) {
                        itemCnt = br.ReadByte();
                        ret += sizeof(byte);
                    }
                }

                this.Items.Clear();
                for(byte i = 0; i < itemCnt; i++) {
                    BattleItem item = new BattleItem();
                    ret += item.Deserialize(buffer, offset + ret, length);
                    this.Items.Add(item.ID, item);
                }

                using (MemoryStream ms = new MemoryStream(buffer, offset + ret, (int)1, false))
                {
                    using (BinaryReader br = new BinaryReader(ms))
                    {
                        softBlockCnt = br.ReadByte();
                        ret += sizeof(byte);
                    }
                }

                this.SoftBlocks.Clear();
                for (byte i = 0; i < softBlockCnt; i++)
                {
                    SoftBlock softBlock = new SoftBlock();
                    ret += softBlock.Deserialize(buffer, offset + ret, length);
                    this.SoftBlocks.Add(softBlock.ID, softBlock);
                }
            }

            // Returns the total bytes consumed, so a caller can advance past this record; 0 when
            // the size check failed.
            return ret;
        }

        /// <summary>
        /// シリアライズ
        /// </summary>
        public int Serialize(byte[] buffer, int offset) {

            int ret = 0;

            // Needs the full current Size from offset to the end of buffer; otherwise nothing is
            // written and 0 is returned.
            if(buffer.Length - offset >= this.Size) {

                // Counts are narrowed to one byte, so with more than 255 entries only the low 8
                // bits are written, while every entry is still serialized after the count.
                byte playerCnt = (byte)this.Players.Count;
                byte bombCnt = (byte)this.Bombs.Count;
                byte itemCnt = (byte)this.Items.Count;
                byte softBlockCnt = (byte)this.SoftBlocks.Count;

                // Writes the same 54-byte block that Deserialize reads, ending with the player
                // count.
                using(MemoryStream ms = new MemoryStream(buffer, offset + ret, (int)54, true)) {
                    using(BinaryWriter bw = new BinaryWriter(ms)) {

                        bw.Write(this.RoomID);
                        ret += sizeof(ulong);

                        bw.Write(this.RoomCreateTime);
                        ret += sizeof(long);

                        bw.Write((byte)this.BattleType);
                        ret += sizeof(byte);

                        bw.Write(this.SyncID);
                        ret += sizeof(uint);

                        bw.Write((byte)this.Sequence);
                        ret += sizeof(byte);

                        bw.Write(this.SequenceUpdateTime);
                        ret += sizeof(long);

                        bw.Write(this.BattleStartTime);
                        ret += sizeof(long);

                        bw.Write(this.BattleLimitTime);
                        ret += sizeof(int);

                        bw.Write(this.Map);
                        ret += sizeof(uint);

                        bw.Write(this.Rule);
                        ret += sizeof(sbyte);

                        bw.Write(this.Level);
                        ret += sizeof(sbyte);

                        bw.Write(this.UseFireRadar);
                        ret += sizeof(bool);

                        bw.Write(this.MaxConnectWaitTime);
                        ret += sizeof(int);

                        bw.Write(playerCnt);
                        ret += sizeof(byte);
                    }
                }

                // BattlePlayer
                foreach(BattlePlayer player in this.Players) {
                    // Players, bombs, items and soft blocks are written in that order, each group
                    // after its count; dictionary entries go out in the dictionary's enumeration
                    // order.
                    ret += player.Serialize(buffer, offset + ret);
                }

                using(MemoryStream ms = new MemoryStream(buffer, offset + ret, (int)1, true)) {
                    using(BinaryWriter bw = new BinaryWriter(ms)) {
                        bw.Write(bombCnt);
                        ret += sizeof(byte);
                    }
                }

                // Bomb
                foreach(Bomb bomb in this.Bombs.Values) {
                    ret += bomb.Serialize(buffer, offset + ret);
                }

                using(MemoryStream ms = new MemoryStream(buffer, offset + ret, (int)1, true)) {
                    using(BinaryWriter bw = new BinaryWriter(ms)) {
                        bw.Write(itemCnt);
                        ret += sizeof(byte);
                    }
                }

                // BattleItem
                foreach(BattleItem item in this.Items.Values) {
                    ret += item.Serialize(buffer, offset + ret);
                }

                using (MemoryStream ms = new MemoryStream(buffer, offset + ret, (int)1, true))
                {
                    using (BinaryWriter bw = new BinaryWriter(ms))
                    {
                        bw.Write(softBlockCnt);
                        ret += sizeof(byte);
                    }
                }

                // SoftBlock
                foreach (SoftBlock softBlock in this.SoftBlocks.Values)
                {
                    ret += softBlock.Serialize(buffer, offset + ret);
                }
            }

            // Returns the total bytes written, so a caller can place the next record right after
            // this one.
            return ret;
        }
    }
}
