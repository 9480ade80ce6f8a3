/*
 * Holds a player's ranking-group and battle-score values and converts them to and from a fixed
 * 64-byte little-endian record. Size adds up the field widths in the same order that Deserialize
 * reads them and Serialize writes them, so all three must change together when a field is added or
 * moved. Deserialize zeroes the object through Reset before reading, and Reset(src) copies every
 * value from another instance. Both ranking ranges travel as a single byte, cast to and from
 * RankingRange.
 */
using System;
using System.IO;

using Garvetra.Absoc;
using Garvetra.Bom.Net;

namespace Garvetra.Bom {

    /// <summary>
    /// バトルスコアの情報
    /// </summary>
    public class BattleScore : IAbsocSerializable {

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BattleScore() {
        }

        /// <summary>
        /// 集計対象とするグループのID
        /// </summary>
        public ulong RankingGroupID {
            get;
            private set;
        }

        /// <summary>
        /// グループのID選出の計算に使った、対応範囲
        /// </summary>
        public RankingRange RankingGroupRange {
            get;
            private set;
        }

        /// <summary>
        /// 集計対象とするグループの有効期限
        /// </summary>
        public long RankingGroupExpire {
            get;
            private set;
        }

        /// <summary>
        /// 最後に参加したランキンググループのID。ゲーム後は同RankingGroupID と同じ。
        /// </summary>
        public ulong LastRankingGroupID {
            get;
            private set;
        }

        /// <summary>
        /// LastRankingGroupIDの計算に使った範囲情報
        /// </summary>
        public RankingRange LastRankingGroupRange {
            get;
            private set;
        }

        /// <summary>
        /// ゲーム参加時点での順位。0は「対象グループが無い/圏外である」事を示す。
        /// </summary>
        public ushort LastRankingGroupRank {
            get;
            private set;
        }

        /// <summary>
        /// 現在のBP
        /// </summary>
        public uint BP {
            get;
            private set;
        }

        /// <summary>
        /// SURVIVAL_BATTLE のみで、このゲーム終了時点での "エンペラーへの合計" BP。通常対戦時には必ず 0 になる
        /// </summary>
        public uint BPTotal {
            get;
            private set;
        }

        /// <summary>
        /// 現在のフラッグ
        /// </summary>
        public ushort Flags {
            get;
            private set;
        }

        /// <summary>
        /// SURVIVAL_BATTLE のみで、このゲーム終了時点での "エンペラーへの合計" フラッグ。通常対戦時には必ず 0 になる
        /// </summary>
        public ushort FlagsTotal {
            get;
            private set;
        }

        /// <summary>
        /// 対戦相手-自分 で算出した 取得プラス分
        /// </summary>
        public ushort Wins {
            get;
            private set;
        }

        /// <summary>
        /// 対戦相手-自分 で算出した 取得プラス分の「最大値」
        /// </summary>
        public ushort WinsRaw {
            get;
            private set;
        }

        /// <summary>
        /// 対戦相手-自分 で算出した 取得プラス分の「最大値」
        /// </summary>
        public ushort WinsMax {
            get;
            private set;
        }

        /// <summary>
        /// 対戦相手-自分 で算出した 取得マイナス分
        /// </summary>
        public ushort Losses {
            get;
            private set;
        }

        /// <summary>
        /// 対戦相手-自分 で算出した 取得マイナス分の「最大値」
        /// </summary>
        public ushort LossesRaw {
            get;
            private set;
        }

        /// <summary>
        /// 対戦相手-自分 で算出した 取得マイナス分の「最大値」
        /// </summary>
        public ushort LossesMax {
            get;
            private set;
        }

        /// <summary>
        /// サーバーの「ペナルティー日付」
        /// </summary>
        public uint PenaltyDate {
            get;
            private set;
        }

        /// <summary>
        /// 本日の対戦不参加回数
        /// </summary>
        public uint PenaltyCount {
            get;
            private set;
        }

        /// <summary>
        /// 累積の対戦不参加回数
        /// </summary>
        public uint PenaltyCountTotal {
            get;
            private set;
        }

        /// <summary>
        /// サイズ
        /// </summary>
        public uint Size
        {
            get {
                // The total is 8+1+8+8+1+2 for the ranking fields, 4+4+2+2 for BP and flags, 6×2
                // for the win and loss counters and 3×4 for the penalty fields, which gives 64
                // bytes.
                uint size = 0;
                // sizeof(long) equals sizeof(ulong), so this width matches the UInt64 that is read
                // and written for the field.
                size += sizeof(long); // RankingGroupID;
                size += sizeof(byte); // RankingGroupRange;
                size += sizeof(long); // RankingGroupExpire;
                size += sizeof(long); // LastRankingGroupID;
                size += sizeof(byte); // LastRankingGroupRange;
                size += sizeof(ushort); // LastRankingGroupRank;
                size += sizeof(uint); // BP;
                size += sizeof(uint); // BPTotal;
                size += sizeof(ushort); // Flags;
                size += sizeof(ushort); // FlagsTotal;
                size += sizeof(ushort); // Wins;
                size += sizeof(ushort); // WinsRaw;
                size += sizeof(ushort); // WinsMax;
                size += sizeof(ushort); // Losses;
                size += sizeof(ushort); // LossesRaw;
                size += sizeof(ushort); // LossesMax;
                size += sizeof(uint); // PenaltyDate;
                size += sizeof(uint); // PenaltyCount;
                size += sizeof(uint); // PenaltyCountTotal;

                return size;
            }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void Reset() {
            RankingGroupID = 0;
            // EMPTY is the RankingRange value used as the cleared state for both range fields.
            RankingGroupRange = RankingRange.EMPTY;
            RankingGroupExpire = 0;
            LastRankingGroupID = 0;
            LastRankingGroupRange = RankingRange.EMPTY;
            LastRankingGroupRank = 0;
            BP = 0;
            BPTotal = 0;
            Flags = 0;
            FlagsTotal = 0;
            Wins = 0;
            WinsRaw = 0;
            WinsMax = 0;
            Losses = 0;
            LossesRaw = 0;
            LossesMax = 0;
            PenaltyDate = 0;
            PenaltyCount = 0;
            PenaltyCountTotal = 0;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void Reset(BattleScore src) {
            // src must be non-null; every property is a value type, so after this call the two
            // instances share no state.
            RankingGroupID = src.RankingGroupID;
            RankingGroupRange = src.RankingGroupRange;
            RankingGroupExpire = src.RankingGroupExpire;
            LastRankingGroupID = src.LastRankingGroupID;
            LastRankingGroupRange = src.LastRankingGroupRange;
            LastRankingGroupRank = src.LastRankingGroupRank;
            BP = src.BP;
            BPTotal = src.BPTotal;
            Flags = src.Flags;
            FlagsTotal = src.FlagsTotal;
            Wins = src.Wins;
            WinsRaw = src.WinsRaw;
            WinsMax = src.WinsMax;
            Losses = src.Losses;
            LossesRaw = src.LossesRaw;
            LossesMax = src.LossesMax;
            PenaltyDate = src.PenaltyDate;
            PenaltyCount = src.PenaltyCount;
            PenaltyCountTotal = src.PenaltyCountTotal;
        }

        /// <summary>
        /// バイナリデータを使って初期化
        /// </summary>
        public int Deserialize(byte[] buffer, int offset, int length) {

            int ret = 0;

            // Clearing first means that when the size check below fails, the result is an all-zero
            // score rather than values left over from an earlier read.
            this.Reset();

            // length is compared against offset, so the span from offset up to length must hold
            // all 64 bytes; otherwise nothing is read and 0 is returned.
            if(length - offset >= this.Size) {
                // ret is still 0 here, so the window starts at offset and spans exactly Size
                // bytes.
                using(MemoryStream ms = new MemoryStream(buffer, offset + ret, (int)this.Size, false)) {
                    using(BinaryReader br = new BinaryReader(ms)) {

                        // ret grows field by field as each value is read; after the last field it
                        // equals Size.
                        this.RankingGroupID = br.ReadUInt64();
                        ret += sizeof(ulong);

                        // Enum.ToObject accepts any byte, so a number RankingRange does not name
                        // still becomes a RankingRange holding that number.
                        this.RankingGroupRange = (RankingRange)Enum.ToObject(typeof(RankingRange), br.ReadByte());
                        ret += sizeof(byte);

                        this.RankingGroupExpire = br.ReadInt64();
                        ret += sizeof(long);

                        this.LastRankingGroupID = br.ReadUInt64();
                        ret += sizeof(ulong);

                        this.LastRankingGroupRange = (RankingRange)Enum.ToObject(typeof(RankingRange), br.ReadByte());
                        ret += sizeof(byte);

                        this.LastRankingGroupRank = br.ReadUInt16();
                        ret += sizeof(ushort);

                        this.BP = br.ReadUInt32();
                        ret += sizeof(uint);

                        this.BPTotal = br.ReadUInt32();
                        ret += sizeof(uint);

                        this.Flags = br.ReadUInt16();
                        ret += sizeof(ushort);

                        this.FlagsTotal = br.ReadUInt16();
                        ret += sizeof(ushort);

                        this.Wins = br.ReadUInt16();
                        ret += sizeof(ushort);

                        this.WinsRaw = br.ReadUInt16();
                        ret += sizeof(ushort);

                        this.WinsMax = br.ReadUInt16();
                        ret += sizeof(ushort);

                        this.Losses = br.ReadUInt16();
                        ret += sizeof(ushort);

                        this.LossesRaw = br.ReadUInt16();
                        ret += sizeof(ushort);

                        this.LossesMax = br.ReadUInt16();
                        ret += sizeof(ushort);

                        // The three penalty values are the last 12 bytes of the record.
                        this.PenaltyDate = br.ReadUInt32();
                        ret += sizeof(uint);

                        this.PenaltyCount = br.ReadUInt32();
                        ret += sizeof(uint);

                        this.PenaltyCountTotal = br.ReadUInt32();
                        ret += sizeof(uint);
                    }
                }
            }
            // On success ret is 64, so the caller can advance past this record; on a short buffer
            // it is 0.
            return ret;
        }

        /// <summary>
        /// シリアライズ
        /// </summary>
        public int Serialize(byte[] buffer, int offset) {

            int ret = 0;

            // Needs 64 bytes between offset and the end of buffer; otherwise nothing is written
            // and 0 is returned.
            if(buffer.Length - offset >= this.Size) {
                using(MemoryStream ms = new MemoryStream(buffer, offset + ret, (int)this.Size, true)) {
                    using(BinaryWriter bw = new BinaryWriter(ms)) {

                        bw.Write(this.RankingGroupID);
                        ret += sizeof(ulong);

                        // The enum is narrowed to one byte, matching the single byte Deserialize
                        // reads back.
                        bw.Write((byte)this.RankingGroupRange);
                        ret += sizeof(byte);

                        bw.Write(this.RankingGroupExpire);
                        ret += sizeof(long);

                        bw.Write(this.LastRankingGroupID);
                        ret += sizeof(ulong);

                        bw.Write((byte)this.LastRankingGroupRange);
                        ret += sizeof(byte);

                        bw.Write(this.LastRankingGroupRank);
                        ret += sizeof(ushort);

                        bw.Write(this.BP);
                        ret += sizeof(uint);

                        bw.Write(this.BPTotal);
                        ret += sizeof(uint);

                        bw.Write(this.Flags);
                        ret += sizeof(ushort);

                        bw.Write(this.FlagsTotal);
                        ret += sizeof(ushort);

                        bw.Write(this.Wins);
                        ret += sizeof(ushort);

                        bw.Write(this.WinsRaw);
                        ret += sizeof(ushort);

                        bw.Write(this.WinsMax);
                        ret += sizeof(ushort);

                        bw.Write(this.Losses);
                        ret += sizeof(ushort);

                        bw.Write(this.LossesRaw);
                        ret += sizeof(ushort);

                        bw.Write(this.LossesMax);
                        ret += sizeof(ushort);

                        bw.Write(this.PenaltyDate);
                        ret += sizeof(uint);

                        bw.Write(this.PenaltyCount);
                        ret += sizeof(uint);

                        bw.Write(this.PenaltyCountTotal);
                        ret += sizeof(uint);
                    }
                }
            }

            // Returns 64 bytes written or 0, mirroring Deserialize, so records can be chained by
            // adding the result to the offset.
            return ret;
        }
    }
}
