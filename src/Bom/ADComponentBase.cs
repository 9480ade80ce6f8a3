/*
 * Shows or hides the object that carries an ad, based on a sequence flag and the engine's
 * publishing state. Update moves m_adInitialized from -1 to 0 on the first frame. On a later frame
 * with a RectTransform it measures a top-left-origin screen Rect, sets the counter to 1, calls
 * OnADInitialize and queues a visibility task. Visibility changes only take effect when Update
 * runs the queued SYSTEM task.
 */
using UnityEngine;
using LORBERIA;
using Bom;

namespace Bom
{
	/// <summary>
	/// 広告コンポーネントべーす（画像、リワードとか）
	/// </summary>
	public class ADComponentBase : ObjectBase
	{
		protected BomType.AD_LOCATION m_adLocation;

		private enum TASK_TYPE
		{
			SYSTEM = 0,		// 基本
			MAX_NUM
		};

		private TaskManager m_cTaskManager = new TaskManager(10, 50, 1000);

		/// <summary>
		/// When false, the queued visibility task leaves the object's active state as it is.
		/// </summary>
		private bool	m_isDelete = true;				// 削除するかどうか（基本trueでオブジェクトの表示状況で切り替わる

		// シーケンス
		private bool m_sequenceVisibility = false;

		protected Rect	m_screenRect;					// スクリーンなRect
		
		// 初期化実行
		protected int	m_adInitialized = -1;		// スクリーンの情報取ってきたらFlag立てる	
		
		protected bool	m_isDeleted = false;		// 消える操作してるよ

		protected virtual void OnADInitialize()
		{
		}

		protected virtual void OnDestroy()
		{
			// From here on OnUpdateVisibility queues nothing.
			m_isDeleted = true;
		}			
		
		/// <summary>
		/// 表示更新
		/// </summary>
		public virtual void OnUpdateVisibility()
		{
			if (m_isDeleted) {
				return;
			}
			m_cTaskManager.Add((int)TASK_TYPE.SYSTEM, _Task_UpdateVisivility);
		}

		protected virtual void Awake()
		{
		}

		protected virtual void Start()
		{
		}
		
		protected virtual void Update()
		{
			if (m_adInitialized < 0) {
				// 初期化
				++m_adInitialized;
			}
			else if (m_adInitialized == 0) {
				// 別コンポーネントから写してるので一回取ればいいだけ
				var rectTransform = GetComponent<RectTransform>();
				
				// The counter stays at 0, so measuring is retried next frame and this frame's
				// tasks are not executed.
				if (rectTransform == null) {
					// ちょっと放置
					return;
				}
				
				// 画面座標に変換してBuildスクリーンサイズで取ってくる
				m_screenRect = new Rect();
				
				Vector3[] corners = new Vector3[4];
				rectTransform.GetWorldCorners(corners);
				
				for(int i = 0; i < corners.Length; i++) {
					if (BomGameEngine.GetInstance() != null) {
						corners[i] = BomGameEngine.GetInstance().GetGameCamera().WorldToScreenPoint(corners[i]);
					}
					else {
						corners[i] = Camera.main.WorldToScreenPoint(corners[i]);
					}
				}
				// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so
				// corners[0] and corners[2] span the rect.
				m_screenRect.width = corners[2].x - corners[0].x;
				m_screenRect.height = corners[2].y - corners[0].y;
				m_screenRect.x	= corners[0].x;
				// Screen points have a bottom-left origin, so y is flipped to measure from the
				// top: with Screen.height 1080, bottom-left y 100 and height 200, y becomes 780.
				m_screenRect.y = Screen.height - corners[0].y - m_screenRect.height;
				
				++m_adInitialized;
				OnADInitialize();
				OnUpdateVisibility();
			}
			
			for (int i = (int)TASK_TYPE.MAX_NUM, j = (int)TASK_TYPE.SYSTEM;
			     j < i; j++)
			{
				m_cTaskManager.Execute(j, true);
			}
		}

		/// <summary>
		/// 表示するかどうか
		/// </summary>
		protected bool IsVisibility()
		{
			// ここで広告表示R/W
			bool	isVisibility = false;
			if (BomGameEngine.GetInstance() != null) {
				isVisibility = BomGameEngine.GetInstance().GetNicoManger().IsPublishing();
			}
			// Before the first Update this reports visible; afterwards, only when the sequence
			// flag is set and the engine is not publishing.
			return (m_adInitialized < 0) || (m_sequenceVisibility && !isVisibility);
		}

		/// <summary>
		/// SetSequenceVisibility影響下
		/// </summary>
		protected bool IsSequenceVisibility() {
			return m_sequenceVisibility;
		}

		/// <summary>
		/// シーケンスの表示Flag
		/// </summary>
		public void SetSequenceVisibility(bool flag) {
			m_sequenceVisibility = flag;
			OnUpdateVisibility();
		}

		/// <summary>
		/// 広告位置情報
		/// </summary>
		public BomType.AD_LOCATION ADLocation {
			get {
				return m_adLocation;
			}
			set {
				m_adLocation = value;
			}
		}

		/// <summary>
		/// 削除するかどうか
		/// </summary>
		public bool IsDelete {
			set {
				m_isDelete = value;
			}
		}
		
		private bool _Task_UpdateVisivility(
			TaskManager.ID tThis,
			int nExecNum,
			float fExecSec,
			System.Object tParam
			)
		{
			// The object is active when the sequence flag is off, or when it is on and
			// IsVisibility holds; for example, flag on while publishing deactivates it.
			if (m_isDelete) {
				if (gameObject) {
					// 表示・非表示
					gameObject.SetActive(IsVisibility() || !m_sequenceVisibility);
				}
			}
			
			return true;
		}
	}
}
