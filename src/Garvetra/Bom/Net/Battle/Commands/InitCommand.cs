/*
 * Carries stage initialisation data. The request code and the response code share one body, a
 * single BattleInfo, so Size ignores the code and the two branches in Serialize and Deserialize do
 * the same work. SetResponseValues sets the response code and loads the BattleInfo to be sent.
 */
using Garvetra.Absoc;

namespace Garvetra.Bom.Net.Battle.Commands
{
	/// <summary>
	/// ステージの初期化。
	/// </summary>
	public class InitCommand : SocketCommand
	{
		public const uint REQUEST = (uint)CommandCode.BATTLE_INIT_REQ;
		public const uint RESPONSE = (uint)CommandCode.BATTLE_INIT_RES;

		public InitCommand()
		{
			BattleInfo = new BattleInfo();
		}

		public BattleInfo BattleInfo
		{
			get;
			private set;
		}

		public override uint Size
		{
			get
			{
				// Size does not depend on the command code, so even a header with an unrecognised
				// code is measured as a full BattleInfo.
				return( BattleInfo.Size );
			}
		}

		public void SetResponseValues( BattleInfo battle_info )
		{
			// コマンドコードを設定。
			Header.Command = ( uint )CommandCode.BATTLE_INIT_RES;

			// Only the header's command code changes here; its other fields keep their previous
			// values.
			BattleInfo.Reset( battle_info );
		}

		public override int Deserialize( byte[] buffer, int offset, int length )
		{
			int used_size = 0;

			if( Header.SIZE > ( length - ( offset + used_size ) ) )
			{
				return( used_size );
			}

			// ヘッダをデシリアライズ。
			used_size += Header.Deserialize( buffer, offset + used_size, length );
			if( used_size == 0 )
			{
				return( used_size );
			}

			// アプリ向け送信データをデシリアライズ。
			if( Size > ( length - ( offset + used_size ) ) )
			{
				// The check uses Size from the current BattleInfo; when the remaining space is
				// smaller, the header is cleared and 0 returned.
				Header.Reset();
				return( 0 );
			}

			if( Header.Command == ( uint )CommandCode.BATTLE_INIT_REQ )
			{
				used_size += BattleInfo.Deserialize( buffer, offset + used_size, length );
			}
			else
			if( Header.Command == ( uint )CommandCode.BATTLE_INIT_RES )
			{
				used_size += BattleInfo.Deserialize( buffer, offset + used_size, length );
			}
			else
			{
				// Any other code clears the header and no body is read.
				Header.Reset();
			}

			return( ( Header.Command == 0 )? 0: used_size );
		}

		public override int Serialize( byte[] buffer, int offset )
		{
			int used_size = 0;

			// ヘッダのバッファサイズの確認。
			if( Header.SIZE > ( buffer.Length - ( offset + used_size ) ) )
			{
				return( used_size );
			}

			// ヘッダをシリアライズ。
			used_size += Header.Serialize( buffer, offset + used_size );

			// アプリのバッファサイズの確認。
			if( Size > ( buffer.Length - ( offset + used_size ) ) )
			{
				return( used_size );
			}

			if( Header.Command == ( uint )CommandCode.BATTLE_INIT_REQ )
			{
				used_size += BattleInfo.Serialize( buffer, offset + used_size );
			}
			else
			if( Header.Command == ( uint )CommandCode.BATTLE_INIT_RES )
			{
				used_size += BattleInfo.Serialize( buffer, offset + used_size );
			}

			return( used_size );
		}
	};
}
