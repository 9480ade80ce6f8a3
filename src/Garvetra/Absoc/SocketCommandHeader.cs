/*
 * Defines the fixed 44-byte header that goes in front of each command's payload, and converts it
 * to and from bytes. Serialize, Deserialize and the static Parse all use the same field order:
 * command, protocol, server time, command number and payload size, then a 20-byte checksum.
 * BinaryWriter and BinaryReader write and read these fields in little-endian form. Reset either
 * clears the fields or copies them from another header into this instance. Deserialize calls Reset
 * first, so a short buffer leaves a zeroed header. The checksum array is created once in the
 * constructor and afterwards only overwritten, never replaced.
 */
using System;
using System.IO;

namespace Garvetra.Absoc {

    /// <summary>
    /// 各送受信コマンドで使われるヘッダ情報のクラス
    /// </summary>
    public class SocketCommandHeader : IAbsocSerializable {

        /// <summary>
        /// ヘッダのバイト数
        /// </summary>
        public const int HEADER_SIZE = 4 + 4 + 8 + 4 + 4 + 20;

        /// <summary>
        /// チェックサムのバイト数
        /// </summary>
        public const int CHECH_SUM_SIZE = 20;

        /// <summary>
        /// ヘッダのバイト数(受信バッファの解析用)
        /// </summary>
        public const int Size = HEADER_SIZE;

        /// <summary>
        /// ヘッダのバイト数(各コマンドのサイズ確認用)
        /// </summary>
        public int SIZE {
            get {
                // Same value as the constant Size, offered as an instance member.
                return HEADER_SIZE;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SocketCommandHeader() {

            this.Command = 0;
            this.Protocol = 0;
            this.DataSize = 0;
            this.CheckSum = new byte[CHECH_SUM_SIZE];
            Array.Clear(this.CheckSum, 0, CHECH_SUM_SIZE);
        }

        /// <summary>
        /// 送受信コマンド
        /// </summary>
        public uint Command {
            get;
            set;
        }

        /// <summary>
        /// プロトコルバージョン
        /// </summary>
        public uint Protocol {
            get;
            set;
        }

        /// <summary>
        /// サーバの時間
        /// </summary>
        public long ServerTime {
            get;
            private set;
        }

        /// <summary>
        /// コマンドの順番を表すシーケンシャル番号
        /// </summary>
        public uint CommandNumber {
            get;
            private set;
        }

        /// <summary>
        /// データのバイト数(ヘッダーのバイト数は含まれない)
        /// </summary>
        public uint DataSize {
            get;
            set;
        }

        /// <summary>
        /// チェックサム
        /// </summary>
        public byte[] CheckSum {
            get;
            private set;
        }

        /// <summary>
        /// サイズ
        /// </summary>
        uint IAbsocSerializable.Size {
            get {
                return HEADER_SIZE;
            }
        }

        /// <summary>
        /// Command のEnum 型取得
        /// </summary>
        public T ToCommand<T>() {
            // Returns the enum member that matches Command when T defines that value; otherwise
            // default(T), which for an enum is its zero value, so an unknown code and a code of 0
            // give the same result.
            if(Enum.IsDefined(typeof(T), this.Command)) {
                return (T)Enum.ToObject(typeof(T), this.Command);
            }
            else {
                return default(T);
            }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void Reset() {
            // Passing null takes the branch that zeroes every field, checksum bytes included.
            this.Reset(null);
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void Reset(SocketCommandHeader src) {

            if(src == null) {

                this.Command = 0;
                this.Protocol = 0;
                this.ServerTime = 0;
                this.CommandNumber = 0;
                this.DataSize = 0;
                Array.Clear(this.CheckSum, 0, CHECH_SUM_SIZE);
            }
            else {

                // 値のコピー
                this.Command = src.Command;
                this.Protocol = src.Protocol;
                this.ServerTime = src.ServerTime;
                this.CommandNumber = src.CommandNumber;
                this.DataSize = src.DataSize;
                // Copies bytes into this instance's own checksum array instead of sharing src's
                // array, so later changes to src do not show up here.
                Buffer.BlockCopy(src.CheckSum, 0, this.CheckSum, 0, CHECH_SUM_SIZE);
            }
        }

        /// <summary>
        /// バイナリデータを使って初期化
        /// </summary>
        public int Deserialize(byte[] buffer, int offset, int length) {

            this.Reset();
            // The check measures from offset to length, so length acts as an end position in
            // buffer; with fewer than 44 bytes the method returns 0 and the header stays zeroed by
            // the Reset above.
            if(length - offset >= SocketCommandHeader.HEADER_SIZE) {
                // The stream is a read-only window of exactly 44 bytes starting at offset, so the
                // reads cannot run past the header.
                using(MemoryStream ms = new MemoryStream(buffer, offset, SocketCommandHeader.HEADER_SIZE, false)) {
                    using(BinaryReader br = new BinaryReader(ms)) {

                        this.Command = br.ReadUInt32();
                        this.Protocol = br.ReadUInt32();
                        this.ServerTime = br.ReadInt64();
                        this.CommandNumber = br.ReadUInt32();
                        this.DataSize = br.ReadUInt32();
                        // ReadBytes returns a new array, and its bytes are copied into the
                        // existing CheckSum array so the array keeps its identity.
                        byte[] readCheckSum = br.ReadBytes(SocketCommandHeader.CHECH_SUM_SIZE);
                        Buffer.BlockCopy(readCheckSum, 0, this.CheckSum, 0, SocketCommandHeader.CHECH_SUM_SIZE);
                    }
                }
                // Returns the bytes consumed so the caller can move on to the payload; for
                // example, with offset 0 the payload starts at byte 44.
                return SocketCommandHeader.HEADER_SIZE;
            }
            else {
                return 0;
            }
        }

        /// <summary>
        /// ヘッダ情報をシリアライズ
        /// </summary>
        public int Serialize(byte[] buffer, int offset) {
            // Needs 44 bytes from offset to the end of buffer; otherwise nothing is written and 0
            // is returned.
            if(buffer.Length - offset >= SocketCommandHeader.HEADER_SIZE) {
                using(MemoryStream ms = new MemoryStream(buffer, offset, SocketCommandHeader.HEADER_SIZE, true)) {
                    using(BinaryWriter bw = new BinaryWriter(ms)) {
                        bw.Write(this.Command);
                        bw.Write(this.Protocol);
                        bw.Write(this.ServerTime);
                        bw.Write(this.CommandNumber);
                        bw.Write(this.DataSize);
                        // Writes all 20 checksum bytes; the constructor fixes the array length at
                        // CHECH_SUM_SIZE.
                        bw.Write(this.CheckSum);
                    }
                }
                return SocketCommandHeader.HEADER_SIZE;
            }
            else {
                return 0;
            }
        }

        /// <summary>
        /// シリアライズされた情報を基に、ヘッダ情報を生成
        /// </summary>
        public static SocketCommandHeader Parse(byte[] buffer, int offset) {

            // Unlike Deserialize, Parse always returns a header: when fewer than 44 bytes remain,
            // it returns this freshly zeroed instance, the same result an all-zero header would
            // give.
            SocketCommandHeader ret = new SocketCommandHeader();

            if(buffer.Length - offset >= SocketCommandHeader.HEADER_SIZE) {
                using(MemoryStream ms = new MemoryStream(buffer, offset, SocketCommandHeader.HEADER_SIZE)) {
                    using(BinaryReader br = new BinaryReader(ms)) {

                        ret.Command = br.ReadUInt32();
                        ret.Protocol = br.ReadUInt32();
                        ret.ServerTime = br.ReadInt64();
                        ret.CommandNumber = br.ReadUInt32();
                        ret.DataSize = br.ReadUInt32();

                        byte[] readCheckSum = br.ReadBytes(SocketCommandHeader.CHECH_SUM_SIZE);
                        Buffer.BlockCopy(readCheckSum, 0, ret.CheckSum, 0, SocketCommandHeader.CHECH_SUM_SIZE);
                    }
                }
            }
            return ret;
        }
    }
}
