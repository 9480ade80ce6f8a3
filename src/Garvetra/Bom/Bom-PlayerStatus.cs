/*
 * Holds a player's state (avatar, five skill ID and float value pairs, fire, speed and bomb
 * ranges, four ability flags, three signed millisecond timers, and key, door, crown and star
 * counts) and converts it to and from a fixed 58-byte little-endian record. Size supplies the
 * record length that Serialize and Deserialize check before using the buffer; both return 0 when
 * it is too short. On the wire each group puts Min and Max before Level, which differs from the
 * property order, so Size, Serialize and Deserialize must change together. Reset either clears all
 * values or copies them from another instance.
 */
using System;
using Garvetra.Absoc;

namespace Garvetra.Bom
{
	/// <summary>
	/// プレイヤー状態。
	/// </summary>
	public class PlayerStatus :
		IAbsocSerializable
	{
		#region プロパティ
		/// <summary>
		/// 使用キャラクタIDを取得する。
		/// </summary>
		/// <value>使用キャラクタID。</value>
		public Byte AvatarID { get; private set; }
		
		/// <summary>
		/// 使用アセットIDを取得する。
		/// </summary>
		/// <value>使用アセットID。</value>
		public Byte AvatarAssetID { get; private set; }

		/// <summary>
		/// キャラクタ覚醒回数を取得する。
		/// </summary>
		/// <value>覚醒回数</value>
		public Byte AvatarLevel { get; private set; }
		
		/// <summary>
		/// スキル1を取得する。
		/// </summary>
		/// <value>スキルID。</value>
		public Byte Skill1 { get; private set; }
		
		/// <summary>
		/// スキル1の値を取得する。
		/// </summary>
		/// <value>値。</value>
		public Single Skill1Value { get; private set; }
		
		/// <summary>
		/// スキル2を取得する。
		/// </summary>
		/// <value>スキルID。</value>
		public Byte Skill2 { get; private set; }
		
		/// <summary>
		/// スキル2の値を取得する。
		/// </summary>
		/// <value>値。</value>
		public Single Skill2Value { get; private set; }
		
		/// <summary>
		/// スキル3を取得する。
		/// </summary>
		/// <value>スキルID。</value>
		public Byte Skill3 { get; private set; }
		
		/// <summary>
		/// スキル3の値を取得する。
		/// </summary>
		/// <value>値。</value>
		public Single Skill3Value { get; private set; }
		
		/// <summary>
		/// スキル4を取得する。
		/// </summary>
		/// <value>スキルID。</value>
		public Byte Skill4 { get; private set; }
		
		/// <summary>
		/// スキル4の値を取得する。
		/// </summary>
		/// <value>値。</value>
		public Single Skill4Value { get; private set; }
		
		/// <summary>
		/// スキル5を取得する。
		/// </summary>
		/// <value>スキルID。</value>
		public Byte Skill5 { get; private set; }
		
		/// <summary>
		/// スキル5の値を取得する。
		/// </summary>
		/// <value>値。</value>
		public Single Skill5Value { get; private set; }
		
		/// <summary>
		/// 火力メモリレベル(現在使われていない）を取得する。
		/// </summary>
		/// <value>火力メモリレベル。</value>
		public Byte FireLevel { get; private set; }
		
		/// <summary>
		/// 最小火力を取得する。
		/// </summary>
		/// <value>最小火力。</value>
		public Byte FireMin { get; private set; }
		
		/// <summary>
		/// 最大火力を取得する。
		/// </summary>
		/// <value>最大火力。</value>
		public Byte FireMax { get; private set; }
		
		/// <summary>
		/// 速度メモリレベル(現在使われていない）を取得する。
		/// </summary>
		/// <value>速度メモリレベル。</value>
		public Byte SpeedLevel { get; private set; }
		
		/// <summary>
		/// 最小速度を取得する。
		/// </summary>
		/// <value>最小速度。</value>
		public Byte SpeedMin { get; private set; }
		
		/// <summary>
		/// 最大速度を取得する。
		/// </summary>
		/// <value>最大速度。</value>
		public Byte SpeedMax { get; private set; }
		
		/// <summary>
		/// 爆弾メモリレベル(現在使われていない）を取得する。
		/// </summary>
		/// <value>爆弾メモリレベル。</value>
		public Byte BombLevel { get; private set; }
		
		/// <summary>
		/// 最小爆弾数を取得する。
		/// </summary>
		/// <value>最小爆弾数。</value>
		public Byte BombMin { get; private set; }
		
		/// <summary>
		/// 最大爆弾数を取得する。
		/// </summary>
		/// <value>最大爆弾数。</value>
		public Byte BombMax { get; private set; }
		
		/// <summary>
		/// 爆弾種類を取得する。
		/// </summary>
		/// <value>爆弾種類。</value>
		public Byte BombType { get; private set; }
		
		/// <summary>
		/// 爆弾つかめるかどうかを取得する。
		/// </summary>
		/// <value>つかめるかどうか。</value>
		public Boolean IsCatchable { get; private set; }
		
		/// <summary>
		/// 爆弾蹴っ飛ばせるかどうかを取得する。
		/// </summary>
		/// <value>蹴っ飛ばせるかどうか。</value>
		public Boolean IsKickable { get; private set; }
		
		/// <summary>
		/// 爆弾すり抜けられるかどうかを取得する。
		/// </summary>
		/// <value>爆弾すり抜けられるかどうか。</value>
		public Boolean IsThroughBombs { get; private set; }
		
		/// <summary>
		/// ソフトブロックすり抜けられるかどうかを取得する。
		/// </summary>
		/// <value>ソフトブロックすり抜けられるかどうか。</value>
		public Boolean IsThroughSoftBlocks { get; private set; }

		/// <summary>
		/// バリア効果開始からの経過時間(msec)を取得する。
		/// マイナスの場合はバリア効果終了からの経過時間。
		/// </summary>
		/// <value>バリア効果開始からの経過時間(msec)。</value>
		public Int32 BarrierStartTime { get; private set; }

		/// <summary>
		/// 爆風ブロック召喚開始からの経過時間(msec)を取得する。
		/// マイナスの場合は爆風ブロック召喚終了からの経過時間。
		/// </summary>
		/// <value>爆風ブロック召喚開始からの経過時間(msec)。</value>
		public Int32 SkulStartTime { get; private set; }

		/// <summary>
		/// スタン効果開始からの経過時間(msec)を取得する。
		/// マイナスの場合はスタン効果終了からの経過時間。
		/// </summary>
		/// <value>スタン効果開始からの経過時間(msec)。</value>
		public Int32 StunStartTime { get; private set; }

		/// <summary>
		/// かぎの個数(0 or 1)を取得する。
		/// </summary>
		/// <value>かぎの個数(0 or 1)。</value>
		public Byte Key { get; private set; }

		/// <summary>
		/// ドアの個数(0 か 1)を取得する。
		/// </summary>
		/// <value>ドアの個数(0 か 1)。</value>
		public Byte Door { get; private set; }

		/// <summary>
		/// 王冠の個数を取得する。
		/// </summary>
		/// <value>王冠の個数。</value>
		public Byte Crown { get; private set; }

		/// <summary>
		/// 星の個数を取得する。
		/// </summary>
		/// <value>星の個数。</value>
		public Byte Star { get; private set; }

		/// <summary>
		/// シリアライズ後のデータサイズを取得する。
		/// </summary>
		/// <value>バッファサイズ。</value>
		public UInt32 Size {
			// Counts bytes by group: 3 avatar bytes, 5 skills of 1+4 bytes (25), 3 fire, 3 speed,
			// 4 bomb, 4 one-byte flags, 3 Int32 timers (12) and 4 item counts. That gives
			// 3+25+3+3+4+4+12+4 = 58. Each group's count must match the fields Serialize and
			// Deserialize handle.
			get {
				UInt32 size = 0;
				size += 3 * sizeof(Byte);	// Avatar
				size += 5 * (sizeof(Byte) + sizeof(Single));	// Skill1-5
				size += 3 * sizeof(Byte);	// Fire
				size += 3 * sizeof(Byte);	// Speed
				size += 4 * sizeof(Byte);	// Bomb
				// sizeof(Boolean) is 1, which matches the single byte BinaryWriter emits per bool.
				// The four flags are catch, kick and the two pass-through abilities.
				size += 4 * sizeof(Boolean);	// Throuch,Catch,Kick
				size += 3 * sizeof(Int32);	// Time
				size += 4 * sizeof(Byte);	// Key,Door,Crown,Star
				return size;
			}
		}
		#endregion

		#region 初期化/終了処理
		/// <summary>
		/// コンストラクタ。
		/// </summary>
		public PlayerStatus()
		{
		}

		/// <summary>
		/// 初期化する。
		/// </summary>
		public void Reset()
		{
			// Every field is set to zero or false. Deserialize in this class does not call this,
			// so a short buffer leaves the earlier values in place.
			this.AvatarID = 0;
			this.AvatarAssetID = 0;
			this.AvatarLevel = 0;
			this.Skill1 = 0;
			this.Skill1Value = 0;
			this.Skill2 = 0;
			this.Skill2Value = 0;
			this.Skill3 = 0;
			this.Skill3Value = 0;
			this.Skill4 = 0;
			this.Skill4Value = 0;
			this.Skill5 = 0;
			this.Skill5Value = 0;
			this.FireLevel = 0;
			this.FireMin = 0;
			this.FireMax = 0;
			this.SpeedLevel = 0;
			this.SpeedMin = 0;
			this.SpeedMax = 0;
			this.BombLevel = 0;
			this.BombMin = 0;
			this.BombMax = 0;
			this.BombType = (Byte)0;
			this.IsCatchable = false;
			this.IsKickable = false;
			this.IsThroughBombs = false;
			this.IsThroughSoftBlocks = false;
			this.BarrierStartTime = 0;
			this.SkulStartTime = 0;
			this.StunStartTime = 0;
			this.Key = 0;
			this.Door = 0;
			this.Crown = 0;
			this.Star = 0;
		}

		/// <summary>
		/// 流し込み元のインスタンスで初期化する。
		/// </summary>
		/// <param name="src">流し込み元のインスタンス。</param>
		public void Reset(PlayerStatus src)
		{
			// Copies each field from src, which must not be null. Every member is a value type, so
			// afterwards this instance shares nothing with src. Min and Max come before Level
			// here, following the wire order rather than the declaration order.
			this.AvatarID = src.AvatarID;
			this.AvatarAssetID = src.AvatarAssetID;
			this.AvatarLevel = src.AvatarLevel;
			this.Skill1 = src.Skill1;
			this.Skill1Value = src.Skill1Value;
			this.Skill2 = src.Skill2;
			this.Skill2Value = src.Skill2Value;
			this.Skill3 = src.Skill3;
			this.Skill3Value = src.Skill3Value;
			this.Skill4 = src.Skill4;
			this.Skill4Value = src.Skill4Value;
			this.Skill5 = src.Skill5;
			this.Skill5Value = src.Skill5Value;
			this.FireMin = src.FireMin;
			this.FireMax = src.FireMax;
			this.FireLevel = src.FireLevel;
			this.SpeedMin = src.SpeedMin;
			this.SpeedMax = src.SpeedMax;
			this.SpeedLevel = src.SpeedLevel;
			this.BombMin = src.BombMin;
			this.BombMax = src.BombMax;
			this.BombLevel = src.BombLevel;
			this.BombType = src.BombType;
			this.IsCatchable = src.IsCatchable;
			this.IsKickable = src.IsKickable;
			this.IsThroughBombs = src.IsThroughBombs;
			this.IsThroughSoftBlocks = src.IsThroughSoftBlocks;
			this.BarrierStartTime = src.BarrierStartTime;
			this.SkulStartTime = src.SkulStartTime;
			this.StunStartTime = src.StunStartTime;
			this.Key = src.Key;
			this.Door = src.Door;
			this.Crown = src.Crown;
			this.Star = src.Star;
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
			// readSize adds each field's width as it is read and ends at 58 after a full record.
			// Without enough bytes it returns 0, and because Reset is not called first, every
			// property keeps its earlier value.
			int readSize = 0;
			// length minus offset must reach Size; for example, offset 100 requires a length of
			// 158 or more. The stream window spans exactly Size bytes from offset.
			if (length - offset >= this.Size) {
				using (var ms = new System.IO.MemoryStream(buffer, offset + readSize, (int)this.Size)) {
					using (var r = new System.IO.BinaryReader(ms)) {
						this.AvatarID = r.ReadByte();
						readSize += sizeof(Byte);
						this.AvatarAssetID = r.ReadByte();
						readSize += sizeof(Byte);
						this.AvatarLevel = r.ReadByte();
						readSize += sizeof(Byte);
						// Each skill is read as an ID byte followed by a 4-byte IEEE single,
						// giving five consecutive 5-byte pairs.
						this.Skill1 = r.ReadByte();
						readSize += sizeof(byte);
						this.Skill1Value = r.ReadSingle();
						readSize += sizeof(Single);
						this.Skill2 = r.ReadByte();
						readSize += sizeof(byte);
						this.Skill2Value = r.ReadSingle();
						readSize += sizeof(Single);
						this.Skill3 = r.ReadByte();
						readSize += sizeof(byte);
						this.Skill3Value = r.ReadSingle();
						readSize += sizeof(Single);
						this.Skill4 = r.ReadByte();
						readSize += sizeof(byte);
						this.Skill4Value = r.ReadSingle();
						readSize += sizeof(Single);
						this.Skill5 = r.ReadByte();
						readSize += sizeof(byte);
						this.Skill5Value = r.ReadSingle();
						readSize += sizeof(Single);
						// The fire, speed and bomb groups are each read as Min, Max, then Level,
						// and BombType follows the bomb Level.
						this.FireMin = r.ReadByte();
						readSize += sizeof(Byte);
						this.FireMax = r.ReadByte();
						readSize += sizeof(Byte);
						this.FireLevel = r.ReadByte();
						readSize += sizeof(Byte);
						this.SpeedMin = r.ReadByte();
						readSize += sizeof(Byte);
						this.SpeedMax = r.ReadByte();
						readSize += sizeof(Byte);
						this.SpeedLevel = r.ReadByte();
						readSize += sizeof(Byte);
						this.BombMin = r.ReadByte();
						readSize += sizeof(Byte);
						this.BombMax = r.ReadByte();
						readSize += sizeof(Byte);
						this.BombLevel = r.ReadByte();
						readSize += sizeof(Byte);
						this.BombType = r.ReadByte();
						readSize += sizeof(Byte);
						// ReadBoolean returns true for any nonzero byte, so a stored 0x02 still
						// reads as true. Each flag takes one byte, counted here as sizeof(byte).
						this.IsCatchable = r.ReadBoolean();
						readSize += sizeof(byte);
						this.IsKickable = r.ReadBoolean();
						readSize += sizeof(byte);
						this.IsThroughBombs = r.ReadBoolean();
						readSize += sizeof(byte);
						this.IsThroughSoftBlocks = r.ReadBoolean();
						readSize += sizeof(byte);
						// The three timers are signed 32-bit millisecond values. Per their
						// property docs, a negative value counts time since the effect ended, so
						// -500 means it ended half a second ago.
						this.BarrierStartTime = r.ReadInt32();
						readSize += sizeof(Int32);
						this.SkulStartTime = r.ReadInt32();
						readSize += sizeof(Int32);
						this.StunStartTime = r.ReadInt32();
						readSize += sizeof(Int32);
						// The last four bytes are the item counts Key, Door, Crown and Star, which
						// close the 58-byte record.
						this.Key = r.ReadByte();
						readSize += sizeof(Byte);
						this.Door = r.ReadByte();
						readSize += sizeof(Byte);
						this.Crown = r.ReadByte();
						readSize += sizeof(Byte);
						this.Star = r.ReadByte();
						readSize += sizeof(Byte);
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
			// writeSize ends at 58 after a full write. When buffer.Length minus offset is below
			// Size, nothing is written and 0 is returned. Here the buffer's own length sets the
			// limit, whereas Deserialize takes a length argument.
			int writeSize = 0;
			if (buffer.Length - offset >= this.Size) {
				// The writable MemoryStream writes straight into the caller's array over exactly
				// Size bytes from offset. BinaryWriter stores multi-byte values little-endian,
				// which is what BinaryReader expects in Deserialize.
				using (var ms = new System.IO.MemoryStream(buffer, offset + writeSize, (int)this.Size, true)) {
					using (var w = new System.IO.BinaryWriter(ms)) {
						w.Write(this.AvatarID);
						writeSize += sizeof(Byte);
						w.Write(this.AvatarAssetID);
						writeSize += sizeof(Byte);
						w.Write(this.AvatarLevel);
						writeSize += sizeof(Byte);
						w.Write(this.Skill1);
						writeSize += sizeof(byte);
						w.Write(this.Skill1Value);
						writeSize += sizeof(Single);
						w.Write(this.Skill2);
						writeSize += sizeof(byte);
						w.Write(this.Skill2Value);
						writeSize += sizeof(Single);
						w.Write(this.Skill3);
						writeSize += sizeof(byte);
						w.Write(this.Skill3Value);
						writeSize += sizeof(Single);
						w.Write(this.Skill4);
						writeSize += sizeof(byte);
						w.Write(this.Skill4Value);
						writeSize += sizeof(Single);
						w.Write(this.Skill5);
						writeSize += sizeof(byte);
						w.Write(this.Skill5Value);
						writeSize += sizeof(Single);
						// Each group's Min, Max, Level order must stay identical to Deserialize,
						// or every later field would be read from the wrong position.
						w.Write(this.FireMin);
						writeSize += sizeof(Byte);
						w.Write(this.FireMax);
						writeSize += sizeof(Byte);
						w.Write(this.FireLevel);
						writeSize += sizeof(Byte);
						w.Write(this.SpeedMin);
						writeSize += sizeof(Byte);
						w.Write(this.SpeedMax);
						writeSize += sizeof(Byte);
						w.Write(this.SpeedLevel);
						writeSize += sizeof(Byte);
						w.Write(this.BombMin);
						writeSize += sizeof(Byte);
						w.Write(this.BombMax);
						writeSize += sizeof(Byte);
						w.Write(this.BombLevel);
						writeSize += sizeof(Byte);
						w.Write(this.BombType);
						writeSize += sizeof(Byte);
						// BinaryWriter writes each bool as one byte, 1 for true and 0 for false.
						w.Write(this.IsCatchable);
						writeSize += sizeof(byte);
						w.Write(this.IsKickable);
						writeSize += sizeof(byte);
						w.Write(this.IsThroughBombs);
						writeSize += sizeof(byte);
						w.Write(this.IsThroughSoftBlocks);
						writeSize += sizeof(byte);
						// Negative timer values are written as two's-complement Int32, so the sign
						// survives the round trip through ReadInt32.
						w.Write(this.BarrierStartTime);
						writeSize += sizeof(Int32);
						w.Write(this.SkulStartTime);
						writeSize += sizeof(Int32);
						w.Write(this.StunStartTime);
						writeSize += sizeof(Int32);
						w.Write(this.Key);
						writeSize += sizeof(Byte);
						w.Write(this.Door);
						writeSize += sizeof(Byte);
						w.Write(this.Crown);
						writeSize += sizeof(Byte);
						w.Write(this.Star);
						writeSize += sizeof(Byte);
					}
				}
			}
			return writeSize;
		}
		#endregion
	}
}
