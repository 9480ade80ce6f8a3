/*
 * Static wrapper over one shared BomGame: StartGame stores the parameters, starts the
 * BomGameEngine system under the given title, and boots it with a BootSequence, a new game camera
 * and the top object. EndGame shuts the engine down before ending the system.
 */
using UnityEngine;
using LORBERIA;

namespace Bom
{
	public class BomGame
		: UnityActionGame
	{
		private static BomGame m_instance = new BomGame();
		private static BomGameEngine m_gameEngine = null;
		private static BomGameParam m_param = null;


		public static void	StartGame(BomGameParam param)
		{
			m_param = param;
			m_gameEngine = m_instance.StartGameSystem<BomGameEngine>(m_param.gameTitle);

			Camera cCamera = m_instance.CreateGameCamera();
			// The engine is started with a null UI camera.
			Camera cUICamera = null;
			
			GameObject cTopObject = m_instance.GetTopGameObject();
			m_gameEngine.Startup(new Bom.BootSequence(), m_param, cTopObject, cCamera, cUICamera);
		}

		public static void	EndGame()
		{
			if (m_gameEngine != null) {
				m_gameEngine.Shutdown();
			}
			m_instance.EndGameSystem();
		}

		public static void	PauseGame(
			bool enable
			)
		{
			m_gameEngine.Pause(enable);
		}
	}
}
