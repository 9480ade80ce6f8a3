/*
 * Shows an arrow parented to the player that points along the virtual controller's drag vector.
 * SetController must supply the controller first, because Task_Initialize keeps waiting while it
 * is null. The controller also supplies the pixel dead zone, converted to world units.
 * Initialization waits for an active player, instantiates the arrow parts under the player's core
 * transform, hides them, and starts UPDATE_ALLOW. That task shows and rotates the arrow every
 * frame while the drag exceeds the dead zone. Visibility requests made before the parts exist are
 * queued in SET_PARAM instead of applied. CacheData is a static preload that reserves one pooled
 * instance of the view prefab.
 */
using System;
using UnityEngine;
using LORBERIA;
using BomType;

namespace Bom {
	/// <summary>
	/// 操作矢印の表示
	/// </summary>
	public class ControlArrowView : Gimmick {
		private enum TASK_TYPE {
			INITIALIZE,
			SET_PARAM,
			UPDATE_POINTER,
			UPDATE_ALLOW,

			MAX_NUM,
		}
		
		/// <summary>
		/// Controller distances in pixels, plus the same distances divided by pixels per unit. For
		/// example, inputDistance 40 with 100 pixels per unit gives inputDistanceWorld 0.4.
		/// </summary>
		private class PadParam {
			public float inputDistance;			//入力距離
			public float targetDistanceLimit;	//スコール陣移動距離

			public float inputDistanceWorld;	//入力距離	ワールド単位
			public float targetDistanceLimitWorld;	//スコール陣移動距離	ワールド単位
		}

		private GameObject m_allowParts;	//矢印部品
		private VirtualController m_controller; //コントローラ
		private PadParam m_padParam;		//パッドパラメータ
		private TaskManager m_taskManager = new TaskManager(10, 50, 1000);

		public static void CacheData() {
			ResourceManager resourceManager = BomGameEngine.GetInstance().GetResourceManager();
			GameObject prefab = null;
			prefab = (GameObject)resourceManager.LoadAsset(BomType.ASSET_BUNDLES.GIMMICK.GetPrefabPath("ControlArrowView"), null);
			PrefabPool.ReserveAsync(prefab, 1);
		}

		protected override void Awake(){
			base.Awake();
		}

		protected override void Start()
		{
			base.Start();
		}

		protected override void Update()
		{
			base.Update();
			if(!m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE)){
				m_taskManager.Execute( (int)TASK_TYPE.INITIALIZE, true );
			}
			else
			if(IsPause()){//ポーズはさむ
				return;
			}
			else{
				for( int i = 1, max = (int)TASK_TYPE.MAX_NUM; i < max; i++ ){
					m_taskManager.Execute( i, true );
				}
			}
		}

		/// <summary>
		/// コントローラ参照のセット
		/// </summary>
		/// <param name="controller">コントローラ</param>
		public void SetController(VirtualController controller){
			lock(this){
				// A null controller is ignored, so any previously set controller and pad
				// parameters stay in place.
				if(controller == null){
					return;
				}
				m_controller = controller;
				VirtualController.Param param = m_controller.GetParam();
				float pixcelPerUnit = m_controller.GetPixcelPerUnit();
				m_padParam = new PadParam();
				m_padParam.inputDistance = param.inputDistance;
				m_padParam.targetDistanceLimit = param.targetDistanceLimit;
				// Task_UpdateAllow compares the drag length against this world-unit threshold.
				m_padParam.inputDistanceWorld = m_padParam.inputDistance/pixcelPerUnit;
				m_padParam.targetDistanceLimitWorld = m_padParam.targetDistanceLimit/pixcelPerUnit;
			}
		}

		/// <summary>
		/// 表示非表示を切り替えます
		/// </summary>
		/// <param name="enable">可視状態か</param>
		public override void SetGraphicsEnable( bool enable )
		{
			lock(this){
				// The parts do not exist yet, so the request is queued with the bool boxed as
				// tParam. Task_ViewEnable applies it once per queued request.
				if(m_allowParts == null){
					m_taskManager.Add( (int)TASK_TYPE.SET_PARAM, Task_ViewEnable, (object)enable );
				}
				else{
					m_allowParts.SetActive( enable );
				}
			}
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public override void InitGameUnit()
		{
			base.InitGameUnit();
			// Needed after ResetGameUnit, which clears every task slot, including INITIALIZE.
			m_taskManager.Add( (int)TASK_TYPE.INITIALIZE, Task_Initialize );
		}

		/// <summary>
		/// リセット
		/// </summary>
		public override void ResetGameUnit()
		{
			base.ResetGameUnit();
			m_taskManager.RemoveAll();
		}
		
		protected GameObject InstantiateChild(GameObject prefab, Transform parent)
		{
			if(prefab == null)
				return null;
			// Positioned at the parent's local origin. Task_Initialize then offsets the arrow
			// upward.
			GameObject go = UnityEngine.Object.Instantiate(prefab) as GameObject;
			if(parent != null){
				go.transform.parent = parent;
			}
			go.transform.localPosition = Vector3.zero;
			return go;
		}

		/// <summary>
		/// 操作ベクトルの取得
		/// </summary>
		private Vector3 GetControlVector()
		{
			return (Vector3)m_controller.GetInputVector();
		}

		/// <summary>
		/// 初期化
		/// </summary>
		private bool Task_Initialize( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			// Calls to SetGraphicsEnable below re-enter this lock. C# Monitor locks are reentrant
			// on the same thread, so this does not deadlock.
			lock(this){
				if(IsInitialized()){
					return true;
				}
				if(m_controller == null){
					// Keeps waiting, returning false each frame, until SetController has been
					// called.
					return false;
				}
				// 必要なオブジェの初期化を確認する。
				CommonWork work = BomGameEngine.GetCommonWork();
				if(	(work == null) ||
					(work.Player == null) ||
					(!work.Player.gameObject.activeSelf)){
					return false;
				}
				Player player = work.Player;
				if(!player.gameObject.activeSelf){
					return false;
				}

				//プレハブ読み込み
				ResourceManager resourceManager = BomGameEngine.GetInstance().GetResourceManager();
				GameObject allowPartsPrefab = null;
				allowPartsPrefab = (GameObject)resourceManager.LoadAsset(BomType.ASSET_BUNDLES.GIMMICK.GetPrefabPath("ControlArrowViewParts"), null);

				// The null check on m_allowParts prevents a second copy when initialization runs
				// again after a reset.
				if(allowPartsPrefab != null && m_allowParts == null){
					m_allowParts = InstantiateChild(allowPartsPrefab, player.GetCoreTransform() );
					m_allowParts.transform.localPosition = new Vector3(0,0.3f,0);
				}
				// If the parts were created, they are hidden immediately. If the prefab failed to
				// load, this only queues a task whose null check makes it a no-op.
				SetGraphicsEnable(false);
				
				m_taskManager.Add( (int)TASK_TYPE.UPDATE_ALLOW, Task_UpdateAllow );
				InitializeFinished();
				return true;
			}
		}
		
		/// <summary>
		/// 矢印の指示オブジェを移動
		/// </summary>
		private bool Task_UpdateAllow( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam ){
			lock(this){
				if(m_allowParts == null){
					// Without parts there is nothing to draw, so returning true ends the task.
					return true;
				}
				BomController.INPUT_STATE state = (BomController.INPUT_STATE)m_controller.GetInputState();
				Vector2 cVec = (Vector2)GetControlVector();
				// Converts the pixel input vector to world units, matching inputDistanceWorld.
				cVec = cVec / m_controller.GetPixcelPerUnit();
				float distance = cVec.magnitude;	//長さ
				// For example, with input (30,40) px at 100 pixels per unit, cVec is (0.3,0.4) and
				// distance is 0.5. With a 0.4 threshold, len is 0.1, so the arrow is shown.
				float len = distance - m_padParam.inputDistanceWorld;
				if(len < 0 || state == BomController.INPUT_STATE.NORMAL_RELEASE){
					if(m_allowParts.activeSelf){//非アクティブ化
						m_allowParts.SetActive(false);//表示非表示
					}
					// Returning false keeps the task running on every frame, hidden or not.
					return false;
				}
				else{
					if(!m_allowParts.activeSelf){//アクティブ化
						m_allowParts.SetActive(true);//表示非表示
					}
				}

				float eulerZ = LORBERIA.Math2D.GetAngle(cVec);	//単位円
				// Rotates around the Z axis. Quaternion.AngleAxis takes the angle in degrees.
				m_allowParts.transform.localRotation = Quaternion.AngleAxis( eulerZ, Vector3.forward );
				return false;
			}
		}


		/// <summary>
		/// 表示を切り替え
		/// </summary>
		private bool Task_ViewEnable( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam ){
			lock(this){
				bool enable = false;
				// A missing parameter means hide.
				if(tParam != null){
					enable = (bool)tParam;
				}
				if(m_allowParts != null){
					m_allowParts.SetActive(enable);
				}
				return true;
			}
		}
	}
}
