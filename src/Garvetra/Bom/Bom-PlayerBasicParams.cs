/*
 * Holds a player's profile values (ID, name, rank fields, icon ID, coin counters and ticket
 * counts) and converts them to and from a fixed 73-byte little-endian record through BinaryReader
 * and BinaryWriter. Size gives the record length. Serialize and Deserialize both check it before
 * touching the buffer, and return 0 when there is too little room. Fields go in one fixed order,
 * so Size, Serialize and Deserialize must change together. Reset either clears all values or
 * copies them from another instance.
 */
using System;
using System.Text;
using Garvetra.Absoc;

namespace Garvetra.Bom
{
	/// <summary>
	/// プレイヤー基本情報。
	/// </summary>
	public class PlayerBasicParams :
		IAbsocSerializable
	{
		#region 定数
		/// <summary>
		/// プレイヤー名数。
		/// </summary>
		public const int PLAYER_NAME_SIZE = 32;
		#endregion

		#region プロパティ
		/// <summary>
		/// プレイヤーIDを取得する。
		/// </summary>
		/// <value>プレイヤーID。</value>
		public Int64 PlayerID { get; private set; }
		
		/// <summary>
		/// プレイヤー名を取得する。
		/// </summary>
		/// <value>プレイヤー名。</value>
		public string Name { get; private set; }
		
		/// <summary>
		/// ランクを取得する。
		/// </summary>
		/// <value>ランク。</value>
		public UInt16 Rank { get; private set; }
		
		/// <summary>
		/// ランクタイプを取得する。
		/// </summary>
		/// <value>ランクタイプ。</value>
		public byte RankType { get; private set; }

		/// <summary>
		/// ランク補正値を取得する。
		/// </summary>
		/// <value>ランク補正値。</value>
		public UInt16 RankVar { get; private set; }

		/// <summary>
		/// アイコンIDを取得する。
		/// </summary>
		/// <value>アイコンID。</value>
		public UInt16 IconID { get; private set; }
		
		/// <summary>
		/// コイン枚数を取得する。
		/// </summary>
		/// <value>コイン枚数。</value>
		public UInt32 Coin { get; private set; }
		
		/// <summary>
		/// コイン最大値を取得する。
		/// </summary>
		/// <value>コイン最大値。</value>
		public UInt32 CoinMax { get; private set; }
		
		/// <summary>
		/// コイン1時間加算上限値を取得する。
		/// </summary>
		/// <value>コイン1時間加算上限値。</value>
		public UInt32 CoinRefillLimit { get; private set; }
		
		/// <summary>
		/// コインが回復する次の時刻を取得する。
		/// </summary>
		/// <value>コインが回復する次の時刻。</value>
		public Int64 CoinEstimatedTime { get; private set; }

		/// <summary>
		/// めがねの個数を取得する。
		/// </summary>
		/// <value>めがね。</value>
		public byte Glasses { get; private set; }

		/// <summary>
		/// バリアチケットの個数を取得する。
		/// </summary>
		/// <value>バリアチケット。</value>
		public byte Barrier {get; private set; }
		
		/// <summary>
		/// スペシャルチケットの個数を取得する。
		/// </summary>
		/// <value>スペシャルチケット。</value>
		public byte SpslotTicket { get; private set; }

		/// <summary>
		/// バトルチケットの個数を取得する。
		/// </summary>
		/// <value>バトルチケット。</value>
		public byte BattleTicket { get; private set; }

		/// <summary>
		/// 友情チケットの個数を取得する。
		/// </summary>
		/// <value>友情チケット。</value>
		public byte FriendTicket { get; private set; }

		/// <summary>
		/// オープンチケットの個数を取得する。
		/// </summary>
		/// <value>オープンチケット。</value>
		public byte OpenTicket { get; private set; }
		
		/// <summary>
		/// シリアライズ後のデータサイズを取得する。
		/// </summary>
		/// <value>バッファサイズ。</value>
		public UInt32 Size {
			// Sums the fixed width of each field in wire order: 8+32+2+1+2+2+4+4+4+8+6×1 gives 73
			// bytes. The result does not depend on the current values, since the name always takes
			// exactly PLAYER_NAME_SIZE bytes.
			get {
				UInt32 size = 0;
				size += sizeof(Int64);				// PlayerID
				size += PlayerBasicParams.PLAYER_NAME_SIZE;	// Name
				size += sizeof(UInt16);				// Rank
				size += sizeof(byte);				// RankType
				size += sizeof(UInt16);				// RankVar
				size += sizeof(UInt16);				// IconID
				size += sizeof(UInt32);				// Coin
				size += sizeof(UInt32);				// CoinMax
				size += sizeof(UInt32);				// CoinRefillLimit
				size += sizeof(Int64);				// CoinEstimatedTime
				size += sizeof(byte);				// Glasses
				size += sizeof(byte);				// Barrier
				size += sizeof(byte);				// SpslotTicket
				size += sizeof(byte);				// BattleTicket
				size += sizeof(byte);				// FriendTicket
				size += sizeof(byte);				// OpenTicket
				return size;
			}
		}
		#endregion
		
		#region 初期化/終了処理
		/// <summary>
		/// コンストラクタ。
		/// </summary>
		public PlayerBasicParams()
		{
		}
		
		/// <summary>
		/// データを初期化する。
		/// </summary>
		public void Reset()
		{
			// Name becomes empty rather than null. Serialize reads Name.Length, and a newly
			// constructed instance keeps a null Name until Reset or Deserialize runs.
			this.PlayerID = 0;
			this.Name = string.Empty;
			this.Rank = 0;
			this.RankType = 0;
			this.RankVar = 0;
			this.IconID = 0;
			this.Coin = 0;
			this.CoinMax = 0;
			this.CoinRefillLimit = 0;
			this.CoinEstimatedTime = 0;
			this.Glasses = 0;
			this.Barrier = 0;
			this.SpslotTicket = 0;
			this.BattleTicket = 0;
			this.FriendTicket = 0;
			this.OpenTicket = 0;
		}
		
		/// <summary>
		/// 参照元インスタンスのデータで初期化する。
		/// </summary>
		/// <param name="src">参照元インスタンス。</param>
		public void Reset(PlayerBasicParams src)
		{
			// Copies every value field by field, and src must not be null. Name refers to the same
			// string instance, which needs no copy because strings are immutable.
			this.PlayerID = src.PlayerID;
			this.Name = src.Name;
			this.Rank = src.Rank;
			this.RankType = src.RankType;
			this.RankVar = src.RankVar;
			this.IconID = src.IconID;
			this.Coin = src.Coin;
			this.CoinMax = src.CoinMax;
			this.CoinRefillLimit = src.CoinRefillLimit;
			this.CoinEstimatedTime = src.CoinEstimatedTime;
			this.Glasses = src.Glasses;
			this.Barrier = src.Barrier;
			this.SpslotTicket = src.SpslotTicket;
			this.BattleTicket = src.BattleTicket;
			this.FriendTicket = src.FriendTicket;
			this.OpenTicket = src.OpenTicket;
		}
		#endregion
		
		#region シリアライズ処理
		/// <summary>
		/// 指定されたバッファからデータを読み込む。
		/// </summary>
		/// <param name="buffer">バッファ。</param>
		/// <param name="offset">バッファ先頭オフセット。</param>
		/// <param name="length">バッファ長。</param>
		/// <returns>読み込んだバイト数。サイズ不足時には0を返す。</returns>
		public int Deserialize(byte[] buffer, int offset, int length)
		{
			// readSize grows by each field's width as it is read, so after a full read it equals
			// Size (73). When the buffer is too short it stays 0.
			int readSize = 0;
			// Clearing first means a buffer that is too short leaves this instance with empty
			// values rather than stale ones.
			this.Reset();
			// The check takes length minus offset as the bytes available; for example, offset 10
			// needs a length of at least 83. The MemoryStream window spans exactly Size bytes, so
			// reading stops at the end of the record.
			if (length - offset >= this.Size) {
				using (var ms = new System.IO.MemoryStream(buffer, offset + readSize, (int)this.Size)) {
					using (var r = new System.IO.BinaryReader(ms)) {
						this.PlayerID = r.ReadInt64();
						readSize += sizeof(Int64);
						// The name fills a fixed 32-byte slot. It is decoded as UTF-8 and NUL
						// characters are trimmed from both ends, which drops the zero padding
						// Serialize adds; for example, "abc" followed by 29 zero bytes becomes
						// "abc".
						this.Name = Encoding.UTF8.GetString(r.ReadBytes(PlayerBasicParams.PLAYER_NAME_SIZE)).Trim('\0');
						readSize += PLAYER_NAME_SIZE;
						this.Rank = r.ReadUInt16();
						readSize += sizeof(UInt16);
						this.RankType = r.ReadByte();
						readSize += sizeof(byte);
						this.RankVar = r.ReadUInt16();
						readSize += sizeof(UInt16);
						this.IconID = r.ReadUInt16();
						readSize += sizeof(UInt16);
						this.Coin = r.ReadUInt32();
						readSize += sizeof(UInt32);
						this.CoinMax = r.ReadUInt32();
						readSize += sizeof(UInt32);
						this.CoinRefillLimit = r.ReadUInt32();
						readSize += sizeof(UInt32);
						this.CoinEstimatedTime = r.ReadInt64();
						readSize += sizeof(Int64);
						this.Glasses = r.ReadByte();
						readSize += sizeof(byte);
						this.Barrier = r.ReadByte();
						readSize += sizeof(byte);
						this.SpslotTicket = r.ReadByte();
						readSize += sizeof(byte);
						this.BattleTicket = r.ReadByte();
						readSize += sizeof(byte);
						this.FriendTicket = r.ReadByte();
						readSize += sizeof(byte);
						this.OpenTicket = r.ReadByte();
						readSize += sizeof(byte);
					}
				}
			}
			return readSize;
		}
		
		/// <summary>
		/// 指定されたバッファにデータを書き込む。
		/// </summary>
		/// <param name="buffer">バッファ。</param>
		/// <param name="offset">バッファ先頭オフセット。</param>
		/// <returns>書き込んだバイト数。サイズ不足時には0を返す。</returns>
		public int Serialize(byte[] buffer, int offset)
		{
			// writeSize counts bytes as each field is written and ends at 73 when the buffer has
			// room. Otherwise 0 is returned and the buffer is not written to.
			int writeSize = 0;
			if (buffer.Length - offset >= this.Size) {
				// The name slot starts as 32 zero bytes and the encoded name fills it from the
				// front, so shorter names are padded with NULs that Deserialize trims. If the
				// UTF-8 form needs more than 32 bytes, GetBytes throws ArgumentException before
				// anything is written; for example, eleven three-byte characters need 33 bytes.
				var nameBuf = new byte[PlayerBasicParams.PLAYER_NAME_SIZE];
				(new UTF8Encoding()).GetBytes(this.Name, 0, this.Name.Length, nameBuf, 0);
				// The writable MemoryStream wraps the caller's array over exactly Size bytes from
				// offset. The BinaryWriter therefore writes straight into buffer in little-endian
				// order, using the same field order Deserialize reads.
				using (var ms = new System.IO.MemoryStream(buffer, offset + writeSize, (int)this.Size, true)) {
					using (var w = new System.IO.BinaryWriter(ms)) {
						w.Write(this.PlayerID);
						writeSize += sizeof(Int64);
						w.Write(nameBuf);
						writeSize += PLAYER_NAME_SIZE;
						w.Write(this.Rank);
						writeSize += sizeof(UInt16);
						w.Write(this.RankType);
						writeSize += sizeof(byte);
						w.Write(this.RankVar);
						writeSize += sizeof(UInt16);
						w.Write(this.IconID);
						writeSize += sizeof(UInt16);
						w.Write(this.Coin);
						writeSize += sizeof(UInt32);
						w.Write(this.CoinMax);
						writeSize += sizeof(UInt32);
						w.Write(this.CoinRefillLimit);
						writeSize += sizeof(UInt32);
						w.Write(this.CoinEstimatedTime);
						writeSize += sizeof(Int64);
						w.Write(this.Glasses);
						writeSize += sizeof(byte);
						w.Write(this.Barrier);
						writeSize += sizeof(byte);
						w.Write(this.SpslotTicket);
						writeSize += sizeof(byte);
						w.Write(this.BattleTicket);
						writeSize += sizeof(byte);
						w.Write(this.FriendTicket);
						writeSize += sizeof(byte);
						w.Write(this.OpenTicket);
						writeSize += sizeof(byte);
					}
				}
			}
			return writeSize;
		}
		#endregion
	}
}
