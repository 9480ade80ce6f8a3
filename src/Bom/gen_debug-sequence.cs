/*
 * Loads and shows the background and user-status UI, then runs two chained web requests before
 * moving to the home sequence. Each frame it drives one slot of its task manager.
 */
using LORBERIA;

namespace Bom
{
	/// <summary>
	/// デバッグ用シーケンス
	/// </summary>
	public class DebugSequence : BomSequenceBase
	{
		enum TASK_TYPE
		{
			// システム
			SYSTEM,

			// タスク最大数
			MAX_NUM,
		}

		private BomUIController			m_uiController;
		private TaskManager				m_taskManager = new TaskManager( 10, 50, 1000 );

		public DebugSequence() : base(null)
		{
		}

		public DebugSequence(object tParam) : base(tParam)
		{
		}

		//-------------------------------------------

		public override void OnInitialize( Sequence tPreSeq )
		{
			m_uiController = BomGameEngine.GetInstance().GetUIController();
			m_uiController.LoadBg();
			m_uiController.LoadUserStatus();
			m_uiController.EnableBg();
			m_uiController.EnableUserStatus();

			// ゲームに必要な通信を行ってホームに戻る
			ServerData serverData = BomGameEngine.GetCommonWork().ServerData;
			UserAuthData userAuthData = serverData.userAuthData;

			// The fade-out completes first, then sign-in with the stored token. The home data
			// request is issued from inside the sign-in callback, so it starts only after sign-in
			// has replied. The sequence change follows the second reply.
			StartFadeOut(delegate () {
				BomWebApi.Request("account.SignIn", (BomWebApiError err1) => {
					BomWebApi.Request("home.GetData", (BomWebApiError err2) => {
						BomGameEngine.GetInstance().GetSequenceManager().Change(new HomeSequence());
					});
				}, "token", userAuthData.token);
			});
		}

		// 更新
		public override void OnUpdate()
		{
			// 通信管理タスク
			int numTask = 1;

			// With numTask fixed at 1, only task index 0 is executed each frame.
			for(int i = 0; i < numTask; i ++){
				m_taskManager.Execute( i, true );
			}
		}

		// ホームシーケンスに戻る
		public void GotoHomeSequence()
		{
			// Performs the same transition that the request chain in OnInitialize makes.
			BomGameEngine.GetInstance().GetSequenceManager().Change(new HomeSequence());
		}
	}
}
