/*
 * Shows a chat face icon on demand. PlayIcon starts the face animation, plays sounds, shows the
 * graphics and sets their z, and a timed task then hides the graphics again. Rendering starts
 * hidden, OnEnable does nothing, and Update only runs the task category, under the same lock that
 * PlayIcon takes.
 */
using LORBERIA;
using USnd;
using UnityEngine;

//=========================================================================
//      チャットアイコンエフェクト
//=========================================================================
namespace Bom
{
	/// <summary>
	/// チャットアイコンエフェクト
	/// </summary>
	public class ChatIconEffect : UnitEffect
	{
		public const float LEGACY_Z_LIMIT = 1000.0f;
		
		/// <summary>
		/// タスク種類
		/// </summary>
		private enum TASK_TYPE
		{
			SYSTEM = 0,
			
			MAX_NUM
		}
		
		/// <summary>
		/// タスクマネージャ
		/// </summary>
		private LORBERIA.TaskManager m_taskManager = new LORBERIA.TaskManager(10, 50, 1000);

		/// <summary>
		/// Zポジション
		/// </summary>
		private float m_z = 0;
		
		/// <summary>
		/// アニメーション名
		/// </summary>
		private string m_animationName = string.Empty;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ChatIconEffect()
		{
		}

		/// <summary>
		/// 開始処理
		/// </summary>
		protected override void Start()
		{
			// Replaces UnitEffect.Start entirely, so no sound plays and m_started stays unset
			// until PlayIcon.
			SetGraphicsEnable(false);
		}
		
		/// <summary>
		/// 有効化
		/// </summary>
		protected override void OnEnable()
		{
			// 開始済みフラグを無視する
			// SetGraphicsEnableを変更すると（非表示から表示へ）
			// 再び呼ばれてインスペクター上のエフェクトが再生されてしまうため投げている
		}
		
		/// <summary>
		/// 1Frame更新
		/// </summary>
		protected override void Update()
		{
			// base.Update is not called, so UnitEffect's check that destroys the unit when its
			// animation ends does not run for this icon.
			lock (this) {
				for (int i=0, iMax=(int)TASK_TYPE.MAX_NUM; i<iMax; i++) {
					m_taskManager.Execute(i);
				}
			}
		}
		
		/// <summary>
		/// アイコン再生
		/// </summary>
		/// <param name="chatId">チャットID</param>
		public void PlayIcon(int chatId)
		{
			lock (this) {
				// アニメーション名
				m_animationName = "Face" + chatId;
				// Plays on layer 0 from normalized time 0, so a repeated call restarts the face
				// from its beginning.
				m_animator.Play(m_animationName, 0, 0.0f);

				// 再生前に開始済みフラグを設定
				// GraphicsのEnableを変更するとOnEnableが再度呼ばれてしまうため投げる
				m_started = true;

				// サウンド再生
				PlaySound();
				
				// 描画を有効化
				SetGraphicsEnable(true);
				
				// Zの値
				// ZをずらさないとHPメーターに描画順が負ける 暫定でハードコーディング
				float z = (m_z > -0.001f && m_z < 0.001f) ? (-8.0f): m_z;
				// Example: an m_z of 0 lies within ±0.001, so z becomes -8. Since -8 is at most
				// LEGACY_Z_LIMIT, the graphics object's world z is set to -8.
				if (z <= LEGACY_Z_LIMIT) {
					GameObject graphicsObj = GetUnitGraphics2DObject();
					if (graphicsObj != null) {
						Vector3 pos = graphicsObj.transform.position;
						pos.z = z;
						graphicsObj.transform.position = pos;
					}
				}
				
				// ポップモーション開始
				m_taskManager.RemoveCategory((int)TASK_TYPE.SYSTEM);
				// Any earlier pop task is removed first, so each call restarts the hide timer.
				m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_PopIcon);
				
				BomGameEngine.GetInstance().GetSoundEngine().Play(USndDefine.LabelString.SE_SELECT_01, 0.0f, 0);
			}
		}

		/// <summary>
		/// ポップアイコン完了
		/// </summary>
		private bool Task_PopIcon(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			if (!m_started || m_animator == null) {
				return true;
			}
			
			float execTime = 1.0f;
			if (tParam != null) {
				// Without a parameter the icon stays visible for 1 second of task time.
				execTime = (float)tParam;
			}
			
			if (fExecSec < execTime) {
				return false;
			}
			
			// Hiding the graphics and clearing m_started together return the icon to its state
			// before PlayIcon.
			SetGraphicsEnable(false);
			m_started = false;

			return true;
		}
	}
}
