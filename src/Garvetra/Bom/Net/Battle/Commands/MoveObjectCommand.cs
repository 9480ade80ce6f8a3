/*
 * Carries a list of moving objects as a one-byte count followed by each object's own encoding. One
 * layout serves both command values, so Size, Serialize and Deserialize do not branch on
 * Header.Command. SetPublishValues stamps the header with the same value as REQUEST and replaces
 * the list with the given objects.
 */
namespace Garvetra.Bom.Net.Battle.Commands
{
    using Garvetra.Absoc;
    using System.Collections.Generic;

    /// <summary>
    /// オブジェクト移動通知コマンド
    /// </summary>
    public class MoveObjectCommand : SocketCommand
    {
        public const uint REQUEST = 574619685u;
        public const uint PUBLISH = 0x22800025u;

        /// <summary>オブジェクト一覧</summary>
        public List<MoveObject> Objects { get; private set; }

        /// <summary>コンストラクタ</summary>
        public MoveObjectCommand()
        {
            // The list is created only here and is later cleared and refilled in place.
            this.Objects = new List<MoveObject>();
        }

        /// <summary>データサイズ</summary>
        public override uint Size
        {
            get
            {
                uint size = 0;
                // One byte for the count; for example, three objects of Size 6 give 1 + 18 = 19
                // bytes.
                size += 1;

                foreach(MoveObject obj in Objects)
                {
                    size += obj.Size;
                }

                return size;
            }
        }

        /// <summary>送信パラメータのセット</summary>
        /// <param name="objects">ターゲット情報</param>
        public void SetPublishValues(List<MoveObject> objects)
        {
            // This is the same literal as REQUEST. The list is cleared even when objects is null,
            // which leaves it empty.
            Header.Command = 574619685u;
            Objects.Clear();
            if (objects != null)
            {
                Objects.AddRange(objects);
            }
        }

        /// <summary>コマンドを逆直列化する</summary>
        /// <param name="buffer">通信バッファ</param>
        /// <param name="offset">受信開始オフセット</param>
        /// <param name="length">受信バッファブロックの長さ</param>
        /// <returns>解析したバッファのサイズ ※０より小さい場合はエラー</returns>
        public override int Deserialize(byte[] buffer, int offset, int length)
        {
            int pos = 0;
            // 最低限のヘッダサイズをチェックでコマンドの先頭を見つける
            if (length - (offset + pos) >= Consts.SIZE_OF_HEADER)
            {
                pos += Header.Deserialize(buffer, offset + pos, length);
                if (pos > 0)
                {
                    // 受信したバッファサイズが残りのデータサイズ以下なのでエラー
                    if (length - (offset + pos) >= Size)
                    {
                        // The count is read first and drives the loop; each MoveObject returns how
                        // many bytes it consumed, and that count moves pos forward.
                        byte count = 0;
                        using (var ms = new System.IO.MemoryStream(buffer, offset + pos, 1, false))
                        {
                            using (var bw = new System.IO.BinaryReader(ms))
                            {
                                count = bw.ReadByte(); pos++;
                            }
                        }

                        // Objects is cleared only after the header and size checks pass, so a
                        // rejected buffer leaves the previous list in place.
                        Objects.Clear();
                        for (byte i = 0; i < count; i++)
                        {
                            MoveObject obj = new MoveObject();
                            pos += obj.Deserialize(buffer, offset + pos, length);
                            Objects.Add(obj);
                        }
                            
                    }
                    else
                    {
                        // データが不足してるのでエラー
                        Header.Reset();
                    }
                }
            }

            // Returns 0 after a header reset; otherwise it returns the header, the count byte and
            // all object bytes.
            return Header.Command > 0 ? pos : 0;
        }

        /// <summary>コマンドを直列化する</summary>
        /// <param name="buffer">通信バッファ</param>
        /// <param name="offset">直列化データの書き込み開始オフセット</param>
        /// <returns>直列化したバッファのサイズ</returns>
        public override int Serialize(byte[] buffer, int offset)
        {
            int pos = 0;
            // バッファに書き込む
            if ((buffer.Length - (offset + pos)) >= Consts.SIZE_OF_HEADER)
            {
                pos += this.Header.Serialize(buffer, offset + pos);

                // バッファに送信データが収まらない
                if ((buffer.Length - (offset + pos)) >= Size)
                {
                    using (var ms = new System.IO.MemoryStream(buffer, offset + pos, 1, true))
                    {
                        using (var bw = new System.IO.BinaryWriter(ms))
                        {
                            // The count is a single byte, so this layout holds at most 255
                            // objects.
                            bw.Write((byte)Objects.Count); pos++;
                        }
                    }

                    // Objects are written in list order, which is the order Deserialize adds them
                    // back.
                    foreach (MoveObject obj in Objects)
                    {
                        pos += obj.Serialize(buffer, offset + pos);
                    }
                }
            }

            // Only the header's count is returned when the body does not fit after it.
            return pos;
        }
    }
}
