/*
 * Carries a player's join to a battle in three forms keyed on Header.Command. The request holds
 * the join parameters. The response holds a player index, a result byte and the battle info. The
 * notification holds a player index, a result byte and the player record. Serialize writes a body
 * only for the request, and Deserialize reads only the response and the notification, so this
 * object builds requests and parses replies. Size depends on the header command, so
 * SetRequestValues must run before Serialize.
 */
namespace Garvetra.Bom.Net.Battle.Commands
{
    using Garvetra.Absoc;

    /// <summary>
    /// 参加要求／通知コマンド
    /// </summary>
    public class JoinCommand : SocketCommand
    {
        public const uint REQUEST = Command.BATTLE_JOIN_REQ;
        public const uint RESPONSE = Command.BATTLE_JOIN_RES;
        public const uint PUBLISH = Command.BATTLE_JOIN_NTC;

        /// <summary>コンストラクタ</summary>
        public JoinCommand()
        {
            // The nested objects are allocated only here. PlayerIndex and ResultCode keep their
            // type defaults until a reply is parsed.
            this.JoinParams = new BattlePlayerJoinParams();
            this.BattleInfo = new BattleInfo();
            this.Player = new BattlePlayer();
        }

        /// <summary>バトル参加時のプレイヤー対戦情報</summary>
        public BattlePlayerJoinParams JoinParams { get; private set; }
        /// <summary>プレイヤーのインデックス</summary>
        public sbyte PlayerIndex { get; private set; }
        /// <summary>応答コード</summary>
        public BattleJoinResult ResultCode { get; private set; }
        /// <summary>対戦情報</summary>
        public BattleInfo BattleInfo { get; private set; }
        /// <summary>プレイヤー情報</summary>
        public BattlePlayer Player { get; private set; }

        /// <summary>データサイズ</summary>
        public override uint Size
        {
            get
            {
                // Counts body bytes only; an unknown command gives 0.
                uint size = 0;

                if (this.Header.Command == Command.BATTLE_JOIN_REQ)
                {
                    size = this.JoinParams.Size;
                }
                else if (this.Header.Command == Command.BATTLE_JOIN_RES)
                {
                    // The 2 is the player index byte and the result byte ahead of BattleInfo; the
                    // notification uses the same two bytes ahead of Player instead.
                    size = 2 + this.BattleInfo.Size;
                }
                else if (this.Header.Command == Command.BATTLE_JOIN_NTC)
                {
                    size = 2 + this.Player.Size;
                }

                return size;
            }
        }

        /// <summary>送信パラメータのセット</summary>
        /// <param name="join_params">バトル参加時のプレイヤー対戦情報</param>
        public void SetRequestValues(BattlePlayerJoinParams join_params)
        {
            // The command is stamped first because Size branches on it. JoinParams is refilled
            // from join_params through Reset and is not replaced.
            Header.Reset();
            Header.Command = Command.BATTLE_JOIN_REQ;
            // マスターの設定
            this.JoinParams.Reset(join_params);
        }

        /// <summary>コマンドを逆直列化する</summary>
        /// <param name="buffer">通信バッファ</param>
        /// <param name="offset">受信開始オフセット</param>
        /// <param name="length">受信バッファブロックの長さ</param>
        /// <returns>解析したバッファのサイズ ※０より小さい場合はエラー</returns>
        public override int Deserialize(byte[] buffer, int offset, int length)
        {
            // Nothing is cleared here, so when a parse fails or stops early, PlayerIndex,
            // ResultCode and the nested objects keep their earlier values.
            int pos = 0;
            // 最低限のヘッダサイズをチェックでコマンドの先頭を見つける
            if (length - (offset + pos) >= Consts.SIZE_OF_HEADER)
            {
                pos += Header.Deserialize(buffer, offset + pos, length);
                // Once the header has been read, Size reflects its command, and the body check
                // below compares the bytes left against that computed size.
                if (pos > 0)
                {
                    // 受信したバッファサイズが残りのデータサイズ以下なのでエラー
                    if (length - (offset + pos) >= Size)
                    {
                        // A request arriving here falls to the else branch, which resets the
                        // header, so it is reported as 0.
                        if (Header.Command == Command.BATTLE_JOIN_RES)
                        {
                            using (var ms = new System.IO.MemoryStream(buffer, offset + pos, 2, false))
                            {
                                using (var bw = new System.IO.BinaryReader(ms))
                                {
                                    this.PlayerIndex = bw.ReadSByte(); pos++;
                                    // Enum.ToObject keeps any byte value, whether or not
                                    // BattleJoinResult defines it.
                                    this.ResultCode = (BattleJoinResult)System.Enum.ToObject(typeof(BattleJoinResult), bw.ReadByte()); pos++;
                                }
                            }
                            pos += this.BattleInfo.Deserialize(buffer, offset + pos, length);
                        }
                        else if (Header.Command == Command.BATTLE_JOIN_NTC)
                        {
                            using (var ms = new System.IO.MemoryStream(buffer, offset + pos, 2, false))
                            {
                                using (var bw = new System.IO.BinaryReader(ms))
                                {
                                    this.PlayerIndex = bw.ReadSByte(); pos++;
                                    this.ResultCode = (BattleJoinResult)System.Enum.ToObject(typeof(BattleJoinResult), bw.ReadByte()); pos++;
                                }
                            }
                            pos += this.Player.Deserialize(buffer, offset + pos, length);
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
            // body bytes.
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
                    // Only the request body is written; with any other command the returned count
                    // covers the header alone.
                    if (this.Header.Command == Command.BATTLE_JOIN_REQ)
                    {
                        pos += JoinParams.Serialize(buffer, offset + pos);
                    }
                }
            }

            return pos;
        }
    }
}
