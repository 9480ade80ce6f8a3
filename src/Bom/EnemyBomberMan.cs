/*
 * Turns a Player into an opponent that sets itself up once, after the main player is active.
 * Update keeps retrying until the map and an active main player exist. It then assigns a free
 * player number, a name and a colour, and m_playerInitialize stops this setup from running again.
 */
using UnityEngine;

using LORBERIA;

namespace Bom
{
	public class EnemyBomberMan : Bom.Player
	{
		bool m_playerInitialize = false;

		public BomType.PLAYER_COLOR enemyPlayerColor = BomType.PLAYER_COLOR.NON;
		bool m_useColorNpc = true;

		public static string[] DUMMY_NPC_NAME_LIST = new string[]{
			"たろう",
			"まる",
			"ランラン",
			"みー",
			"ママ",
			"めけめけ",
			"もりぞう",
			"りんこ",
		};

		//----------------------------------------------------------
		/*!
			@brief	メンバー物を初期化
			@param	なし
			@retval	なし
		*/
		//----------------------------------------------------------
		protected override void Update()
		{
			base.Update();

			// リスポーンされるのを待つ
			if( m_playerInitialize ){
				return;
			}
			CommonWork commonWork = BomGameEngine.GetCommonWork();
			if( commonWork == null || commonWork.Map == null ){
				return;
			}
			if( commonWork.Player == null || !commonWork.Player.gameObject.activeSelf ){
				return;
			}

			// Zero or less means no number has been assigned yet. The free colour number that
			// comes back is also used as the player number.
			if( GetPlayerNo() <= 0 ){
				bool bNpc = ( GetStatusData().playerType == 0 );
				int nNo = GetUtility.GetEmptyPlayerColor( GetStatusData().playerColor, ( bNpc && m_useColorNpc ) );
				SetPlayerNo( nNo );

				int nNameNo = 0;
				// Numbers past the end of the name list fall back to the first name.
				if( nNo < DUMMY_NPC_NAME_LIST.Length ){
					nNameNo = nNo;
				}
				string strName = DUMMY_NPC_NAME_LIST[nNameNo];
				SetPlayerName( strName );

				int nPlayerType = 0;
				if( commonWork.Player != null ){
					nPlayerType = commonWork.Player.GetStatusData().playerType;
				}
				// A non-NPC whose player type differs from the main player's is reset to colour 0.
				// A set enemyPlayerColor then overrides either choice.
				if( !bNpc && nPlayerType != GetStatusData().playerType ){
					SetPlayerColor( 0 );
				}
				if( enemyPlayerColor != BomType.PLAYER_COLOR.NON ){
					SetPlayerColor( (int)enemyPlayerColor );
				}

				// プレイヤーだった場合を前提に再生性高
				ChangeCharacter( -1, -1 );

				// 練習バトルの場合はリスポーン時のSE
				ClearCheckEvent clearCheckEvent = commonWork.ClearCheckEvent;
				Bom.PlayData playData = commonWork.PlayData;
				if( ( clearCheckEvent != null && clearCheckEvent.IsPracticeBattle() ) &&
					( playData != null && playData.isGameStart ) ){
					BomGameEngine.GetInstance().GetSoundEngine().Play( USnd.USndDefine.LabelString.SE_RESPAWN );
				}
			}

			// Set even when a number was already assigned, so the setup runs at most once per
			// instance.
			m_playerInitialize = true;
		}

		public override void InitGameUnit()
		{
			base.InitGameUnit();
		}

		public void SetUseNpcColor( bool enable )
		{
			m_useColorNpc = enable;
		}

		protected override void Construct( BomType.UNIT_TYPE type )
		{
			// NON falls back to ENEMY, the same as in Enemy.Construct.
			if( type == BomType.UNIT_TYPE.NON ){
				type = BomType.UNIT_TYPE.ENEMY;
			}

			base.Construct( type );
		}
	}
}
