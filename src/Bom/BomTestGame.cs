/*
 * Static entry point for the test game. StartGame starts the engine under the given title, creates
 * a camera and boots the sequence named by startSequenceName; EndGame shuts it down. PauseGame
 * forwards to the engine and must come after StartGame.
 */
using System;

using UnityEngine;
using LORBERIA;

namespace Bom
{
	public class BomTestGame : UnityActionGame 
	{
//---------------------------------------------------------------------------
		private static BomTestGame m_instance = new BomTestGame();
		private static BomGameEngine m_gameEngine = null;
		private static BomTestGameParam m_param = null;

		public static void StartGame( string startSequenceName, BomTestGameParam param )
		{
			m_param = param;

			// 実行するエンジンの初期化
			m_gameEngine = m_instance.StartGameSystem<BomGameEngine>( m_param.gameTitle );

			// サンプルのゲーム処理の実行
			GameObject go = m_instance.GetTopGameObject();

			Camera camera = m_instance.CreateGameCamera();
			Camera backCamera = null;

			// The name is looked up in the Bom namespace; an unknown name, or a type that is not a
			// Sequence, starts no sequence even though the engine is already up.
			Type type = Type.GetType( "Bom." + startSequenceName );
			if( type != null )
			{
				object instance = Activator.CreateInstance(type);

				Sequence startSequence = instance as Sequence;
				if( startSequence != null )
				{
					// The first instance only checks the type; a second, new instance is the one
					// that gets started.
					m_gameEngine.Startup( (Sequence)Activator.CreateInstance( type ), param, go, camera, backCamera );
				}
			}
		}

		public static void EndGame()
		{
			if ( m_gameEngine != null )
			{
				m_gameEngine.Shutdown();
			}

			m_instance.EndGameSystem();
		}

		public static void PauseGame( bool enable )
		{
			m_gameEngine.Pause( enable );
		}
	}

	/// <summary>
	/// Adds no fields to GameStartParam.
	/// </summary>
	[System.Serializable]
	public class BomTestGameParam : GameStartParam 
	{
	}

}
