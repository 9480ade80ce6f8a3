/*
 * Builds and drives the on-screen virtual input for play: a joystick or pad controller for the
 * chosen INPUT_TYPE, plus its pad, arrow and border views. All per-frame work goes through one
 * TaskManager, with one category per TASK_TYPE. Start queues Task_Initialize, which waits for an
 * active player and then requests ChangeController. Update runs only the INITIALIZE category until
 * it empties; after that, unless paused, it runs every other category in enum order each frame.
 * Task_ChangeController builds the controller and views, then calls Reset, which refills the
 * categories with the system update and paired start/update draw tasks. These tasks share the
 * controller and view fields under lock(this), showing views while the area is touched and hiding
 * them on release.
 */
using UnityEngine;
using LORBERIA;
using Bom;

namespace Bom{
public class BomController : ObjectBase
{
	// 入力種類
	public enum INPUT_TYPE
	{
		MOVE_JOYSTICK	= 0,	// タッチした位置を中心に表示するジョイスティック
		JOYSTICK,				// 固定されたジョイスティック
		MOVE_PAD,				// タッチした位置を中心に表示する方向キー
		FIX_JOYSTICK,			// 固定されたジョイスティック
		FIX_BUTTON,				// 固定されたボタン（チュートリアルの案内文だけが見る。コントローラーは作らない）

		MAX_NUM,
		/// <summary>
		/// PAD_TOUCH has the same value as MOVE_PAD, so any switch on INPUT_TYPE treats both as one
		/// case; MAX_NUM counts only the distinct values before it.
		/// </summary>
		PAD_TOUCH		= MOVE_PAD,
	};

	// 入力状態
	public enum INPUT_STATE
	{
		/// <summary>
		/// Compared as ints against the controller's GetInputState in IsInputed; NON (0) means no
		/// direction is held.
		/// </summary>
		NON		= 0,
		RIGHT,
		UP,
		LEFT,
		DOWN,

		MAX_NUM,
		/// <summary>
		/// NONE and NORMAL_RELEASE are aliases of NON, so a release reads the same as no input.
		/// </summary>
		NONE	= NON,
		NORMAL_RELEASE	= NON,	// 入力を離した
	};

	// タスク種別
	private enum TASK_TYPE
	{
		/// <summary>
		/// Each value is a TaskManager category. Update runs INITIALIZE alone until it empties,
		/// then SYSTEM through DROW_BORDER in this order every frame, so SystemUpdate runs before a
		/// type change and before the draw tasks read touch state.
		/// </summary>
		INITIALIZE		= 0,
		SYSTEM,			// システム処理
		CHANGE_CTRL,	// 入力タイプ変更
		CREATE_CTRL_VIEW,	// コントロールビュー生成
		DROW_VIEW,
		DROW_CONTROLLER,
		DROW_BORDER,

		MAX_NUM
	};

	// キャッシュデータ
	static public void CacheData()
	{
		// Static, so it can run before any BomController exists; loads the view prefabs and lets
		// the joystick, pad and control view classes cache their own data.
		ResourceManager resourceManager = BomGameEngine.GetInstance().GetResourceManager();
		resourceManager.LoadAsset(BomType.ASSET_BUNDLES.GIMMICK.GetPrefabPath("ControllerJyoyStickView"));
		ControllerJoyStickView.CacheData();
		resourceManager.LoadAsset(BomType.ASSET_BUNDLES.GIMMICK.GetPrefabPath("ControllerPadView"));
		ControllerPadView.CacheData();
		resourceManager.LoadAsset(BomType.ASSET_BUNDLES.GIMMICK.GetPrefabPath("ControlBorderView"));
		resourceManager.LoadAsset(BomType.ASSET_BUNDLES.GIMMICK.GetPrefabPath("ControlView"));
		ControlView.CacheData();
	}

	/// <summary>
	/// Parent and position anchor for the pad view and the object each virtual controller is built
	/// on; if left unset, Task_Initialize falls back to this component's own GameObject.
	/// </summary>
	[SerializeField]
	private GameObject				m_controllerObject;			// ジョイスティック画像・位置基準
	/// <summary>
	/// Type used for the first build; afterwards it holds the type that Task_ChangeController last
	/// built successfully.
	/// </summary>
	[SerializeField]
	private BomController.INPUT_TYPE	m_controllerType		= INPUT_TYPE.JOYSTICK;
	/// <summary>
	/// One TaskManager holds all per-frame work of this component, each task added under a
	/// TASK_TYPE category.
	/// </summary>
	private TaskManager				m_taskManager			= new TaskManager( 10, 50, 1000 );
	/// <summary>
	/// Null until Task_ChangeController builds one; IsInitialized and the query methods treat null
	/// as not ready.
	/// </summary>
	private VirtualController		m_controller			= null;
	private Gimmick					m_padView				= null;		// ジョイスティック描画
	private Gleam					m_controlBorderView		= null;		// 当たり判定描画
	private ControlArrowView		m_controlView			= null;		// 矢印描画
	private bool					m_pause					= false;
	/// <summary>
	/// Thresholds on the controller's input-area ratio: the border view appears once |x| reaches
	/// 0.95 or |y| reaches 0.9.
	/// </summary>
	private readonly Vector2		BORDER_ENABLE_RATIO		= new Vector2( 0.95f, 0.9f );
	/// <summary>
	/// Clamped to 0..1 and read only when Task_ChangeController builds a controller, so a new value
	/// has no effect until the next rebuild.
	/// </summary>
	private float					m_inputSensitivity		= 0;	// 入力に対する感度
	/// <summary>
	/// When false, Task_StartDrawView never shows the arrow; m_controlPadGraphicsEnable does the
	/// same for the pad in Task_StartDrawController.
	/// </summary>
	private bool					m_controlViewGraphicsEnable		= true;		// 描画有無
	private bool					m_controlPadGraphicsEnable		= true;		// 描画有無

	// -------------------
	// Unityメソッド
	// -------------------

	private void Awake()
	{
		CommonWork commonWork = BomGameEngine.GetCommonWork();
		// Registers this instance in the shared work area only if no other controller is
		// registered yet.
		if( commonWork != null && commonWork.BomController == null ) {
			commonWork.BomController = this;
		}
	}

	private void Start()
	{
		// Everything else waits for this task, see Update.
		m_taskManager.Add( (int)TASK_TYPE.INITIALIZE, Task_Initialize, null, false );
	}

	private void Update()
	{
		// 初期化中
		if( !m_taskManager.IsEmpty( (int)TASK_TYPE.INITIALIZE ) ) {
			// Only the initialize category runs until it is empty, so no system or draw task runs
			// against a null controller.
			m_taskManager.Execute( (int)TASK_TYPE.INITIALIZE, true );
			return;
		}

		// While paused no category runs, so the controller is not updated and a queued type change
		// waits.
		if( m_pause ) {
			return;
		}

		// Categories run in TASK_TYPE order from SYSTEM to DROW_BORDER.
		for( int type = (int)TASK_TYPE.SYSTEM; type < (int)TASK_TYPE.MAX_NUM; type++ ) {
			m_taskManager.Execute( type, true );
		}
	}

	private void OnDestroy()
	{
		CommonWork commonWork = BomGameEngine.GetCommonWork();
		if( commonWork != null ) {
			// Clears the shared reference whenever this instance is destroyed.
			commonWork.BomController = null;
		}
	}

	// -------------------
	// パブリックメソッド
	// -------------------

	// エリアタッチ時ならtrue
	public bool IsAreaTouched()
	{
		// False until a controller has been built.
		if( m_controller == null ) {
			return false;
		}

		return m_controller.IsAreaTouched();
	}

	// 操作入力時ならtrue
	public bool IsInputed()
	{
		if( m_controller == null ) {
			return false;
		}

		// Any non-zero direction state counts as input.
		return ( m_controller.GetInputState() != (int)INPUT_STATE.NON );
	}

	// 操作入力時ならtrue
	public bool IsInputed( BomController.INPUT_STATE type )
	{
		if( m_controller == null ) {
			return false;
		}

		return ( m_controller.GetInputState() == (int)type );
	}

	// 初期化完了時ならtrue
	public bool IsInitialized()
	{
		// Becomes true once Task_ChangeController has built a controller, not when
		// Task_IInitialize finishes.
		return m_controller != null;
	}

	// 操作無効化
	public void SetPause( bool enable )
	{
		// For JOYSTICK and FIX_JOYSTICK only views whose update task is active, that is views
		// shown for a touch in progress, are toggled, so unpausing does not show views that were
		// hidden with no touch.
		if( m_controllerType == INPUT_TYPE.JOYSTICK
			|| m_controllerType == INPUT_TYPE.FIX_JOYSTICK ) {
			if( m_taskManager.IsTaskType( (int)TASK_TYPE.DROW_VIEW, Task_UpdateDrawView ) && m_controlView != null ) {
				m_controlView.SetGraphicsEnable( !enable );
			}
			if( m_taskManager.IsTaskType( (int)TASK_TYPE.DROW_CONTROLLER, Task_UpdateDrawController ) && m_padView != null ) {
				m_padView.SetGraphicsEnable( !enable );
			}
			if( m_taskManager.IsTaskType( (int)TASK_TYPE.DROW_BORDER, Task_UpdateDrawBorderView ) && m_controlBorderView != null ) {
				m_controlBorderView.SetGraphicsEnable( !enable );
			}
		} else {
			// For the other types the arrow and pad are toggled directly; the border view is left
			// as it is.
			if( m_controlView != null ) {
				m_controlView.SetGraphicsEnable( !enable );
			}
			if( m_padView != null ) {
				m_padView.SetGraphicsEnable( !enable );
			}
		}
		m_pause = enable;
	}

	// コントローラー描画の有無を設定
	public void SetControllerPadGraphicEnable( bool enable, Vector3 viewportPos )
	{
		// Does nothing before a pad view exists.
		if( m_padView == null ) {
			return;
		}

		m_padView.SetGraphicsEnable( enable );

		Camera camera = BomGameEngine.GetInstance().GetGameCamera();
		Vector3 worldPos = camera.ViewportToWorldPoint( viewportPos );
		// Moves the anchor to the viewport point but keeps the pad view's current z, so the pad
		// stays at its depth.
		m_controllerObject.transform.position = new Vector3( worldPos.x, worldPos.y, m_padView.transform.position.z );
	}

	// 矢印描画の有無を設定
	public void SetControlViewGraphicsEnable( bool enable )
	{
		m_controlViewGraphicsEnable = enable;
	}

	// パッドビュー描画の有無を設定
	public void SetControlPadGraphicsEnable( bool enable )
	{
		m_controlPadGraphicsEnable = enable;
	}

	// 入力に対する感度
	public void SetInputSensitivity( float val )
	{
		// Out-of-range values are clamped, e.g. 1.3 becomes 1 and -0.2 becomes 0.
		if( val < 0 ) {
			val = 0;
		} else if( 1 < val ) {
			val = 1;
		}

		m_inputSensitivity = val;
	}

	// ビューポート座標系
	public Rect GetControllerAreaRect()
	{
		// Uses m_controller without a null check, so call only once IsInitialized is true; the
		// same holds for SetControllerAreaRect and GetInputWorldPosition.
		return m_controller.GetControllerAreaRect();
	}

	// ビューポート座標系
	public void SetControllerAreaRect( Rect rect )
	{
		m_controller.SetControllerAreaRect( rect );
	}

	// ワールド座標系
	public Rect GetControllerAreaRectWorld()
	{
		Camera camera		= m_controller.GetCamera();
		Rect viewportRect	= m_controller.GetControllerAreaRect();
		// Passing -camera.z as the distance puts both corners on z = 0 when the camera looks along
		// +z; min is the top-left viewport corner, max the bottom-right.
		Vector3 min			= camera.ViewportToWorldPoint( new Vector3( viewportRect.xMin, viewportRect.yMax, -camera.transform.position.z ) );
		Vector3 max			= camera.ViewportToWorldPoint( new Vector3( viewportRect.xMax, viewportRect.yMin, -camera.transform.position.z ) );

		// Rebuilt from the bottom-left: corners min (-3, 5) and max (2, -5) give Rect(-3, -5, 5,
		// 10).
		return new Rect( min.x, max.y, max.x - min.x, min.y - max.y );
	}

	// 入力タイプ変更
	public void ChangeController( BomController.INPUT_TYPE inputType )
	{
		lock( this ) {
			// Dropping any pending change first means only the latest request applies; it runs
			// during the CHANGE_CTRL pass of a later Update, not immediately.
			m_taskManager.RemoveCategory( (int)TASK_TYPE.CHANGE_CTRL );
			m_taskManager.Add( (int)TASK_TYPE.CHANGE_CTRL, Task_ChangeController, inputType, false );
		}
	}

	public bool IsBorderDraw()
	{
		// True only while a border is shown, since the update task replaces the start task only
		// then.
		return m_taskManager.IsTaskType( (int)TASK_TYPE.DROW_BORDER, Task_UpdateDrawBorderView );
	}


	public Vector2 GetInputWorldPosition()
	{
		Camera camera = BomGameEngine.GetInstance().GetGameCamera();

		Vector2 inputPos = m_controller.GetInputPosition();
		// A zero screen position is treated as no input and returned as zero rather than
		// converted.
		if( inputPos == Vector2.zero ) {
			return Vector2.zero;
		}

		Vector2 worldPos = camera.ScreenToWorldPoint( inputPos );
		return worldPos;
	}

	// リセット
	public void Reset()
	{
		lock( this ) {
			// lock is re-entrant, so Task_ChangeController can call this while holding the same
			// lock.
			if( m_controller != null ) {
				m_controller.Reset();
			}
			SetGraphicEnableAll( false );

			// 基本処理
			m_taskManager.RemoveAll();
			m_taskManager.Add( (int)TASK_TYPE.CREATE_CTRL_VIEW, Task_CreateControlView, null, false );
			m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_UpdateSystem, null, false );
			m_taskManager.Add( (int)TASK_TYPE.DROW_VIEW, Task_StartDrawView, null, false );

			// Joystick types get show-on-touch pad and border tasks; the touch-following types
			// keep the pad shown permanently and get no border task.
			if( m_controllerType == INPUT_TYPE.JOYSTICK
				|| m_controllerType == INPUT_TYPE.FIX_JOYSTICK ) {
				m_taskManager.Add( (int)TASK_TYPE.DROW_CONTROLLER, Task_StartDrawController, null, false );
				m_taskManager.Add( (int)TASK_TYPE.DROW_BORDER, Task_StartDrawBorderView, null, false );
			} else {
				m_taskManager.Add( (int)TASK_TYPE.DROW_CONTROLLER, Task_SetPadViewGraphicsEnable, true, false );
			}
		}
	}

	// -------------------
	// プロテクトメソッド
	// -------------------

	protected GameObject InstantiateChild( GameObject prefab, GameObject parent )
	{
		// A null prefab yields null, so callers that read a component from the result need the
		// prefab loaded.
		if( prefab == null ) {
			return null;
		}
		GameObject o = GameObject.Instantiate( prefab );
		if( parent != null ) {
			o.transform.parent = parent.transform;
		}
		// Zeroing the local position puts the child at its parent's origin, or at the world origin
		// when there is no parent.
		o.transform.localPosition = Vector3.zero;
		return o;
	}

	protected GameObject CreatePadView( GameObject prefab )
	{
		if( prefab == null ) {
			return null;
		}

		// Destroys any current pad view before making the new one under m_controllerObject.
		if( m_padView != null ) {
			m_padView.DestroyUnitGameObject();
		}
		return InstantiateChild( prefab, m_controllerObject );
	}

	protected void SetGraphicEnableAll( bool enable )
	{
		if( m_controlView != null ) {
			m_controlView.SetGraphicsEnable( enable );
		}
		if( m_padView != null ) {
			m_padView.SetGraphicsEnable( enable );
		}
	}

	// -------------------
	// プライベートメソッド
	// -------------------


	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="tThis">管理ID</param>
	/// <param name="nExecNum">実行回数</param>
	/// <param name="fExecSec">実行時間</param>
	/// <param name="tParam">引数</param>
	private bool	Task_Initialize( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
	{
		lock( this ) {
			// プレイヤーが非表示ならエラー
			CommonWork commonWork = BomGameEngine.GetCommonWork();
			// Returns false until the player exists and is active; while this category is not
			// empty Update runs nothing else.
			if( commonWork == null || commonWork.Player == null || !commonWork.Player.gameObject.activeSelf ) {
				return false;
			}

			if( m_controllerObject == null ) {
				m_controllerObject = gameObject;
			}

			// コントローラータイプをメンバに登録
			if( m_taskManager.IsEmpty( (int)TASK_TYPE.CHANGE_CTRL ) ) {
				ChangeController( m_controllerType );
			}

			return true;
		}
	}

	/// <summary>
	/// システム処理
	/// </summary>
	/// <param name="tThis">管理ID</param>
	/// <param name="nExecNum">実行回数</param>
	/// <param name="fExecSec">実行時間</param>
	/// <param name="tParam">引数</param>
	private bool	Task_UpdateSystem( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
	{
		lock( this ) {
			// Drives the controller every frame and never hands off to another task.
			m_controller.SystemUpdate();

			return false;
		}
	}

	private bool	Task_SetPadViewGraphicsEnable( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
	{
		// Returns false while the bool parameter or the pad view is missing, true once the value
		// is applied.
		if( tParam == null || m_padView == null ) {
			return false;
		}

		System.Boolean enable = (bool)tParam;
		m_padView.SetGraphicsEnable( enable );

		return true;
	}

	private bool	Task_SetContorolViewGraphicsEnable( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
	{
		if( tParam == null || m_controlView == null ) {
			return false;
		}

		System.Boolean enable = (bool)tParam;
		m_controlView.SetGraphicsEnable( enable );

		return true;
	}

	/// <summary>
	/// 矢印描画開始
	/// </summary>
	/// <param name="tThis">管理ID</param>
	/// <param name="nExecNum">実行回数</param>
	/// <param name="fExecSec">実行時間</param>
	/// <param name="tParam">引数</param>
	private bool	Task_StartDrawView( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
	{
		lock( this ) {
			// Waits for an area touch and for arrow drawing to be allowed, then shows the arrow
			// and hands DROW_VIEW to Task_UpdateDrawView.
			if( m_controller == null || !m_controller.IsAreaTouched() ) {
				return false;
			}

			if( !m_controlViewGraphicsEnable ) {
				return false;
			}

			if( m_controlView != null ) {
				m_controlView.SetGraphicsEnable( true );
			}

			m_taskManager.Add( (int)TASK_TYPE.DROW_VIEW, Task_UpdateDrawView, null, false );
			return true;
		}
	}

	/// <summary>
	/// 矢印描画
	/// </summary>
	/// <param name="tThis">管理ID</param>
	/// <param name="nExecNum">実行回数</param>
	/// <param name="fExecSec">実行時間</param>
	/// <param name="tParam">引数</param>
	private bool	Task_UpdateDrawView( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
	{
		lock( this ) {
			if( m_controller == null ) {
				return false;
			}

			// On release the arrow is hidden and Task_StartDrawView is queued again, so the two
			// tasks alternate once per touch.
			if( !m_controller.IsAreaTouched() ) {
				if( m_controlView != null ) {
					m_controlView.SetGraphicsEnable( false );
				}
				m_taskManager.Add( (int)TASK_TYPE.DROW_VIEW, Task_StartDrawView, null, false );
				return true;
			}

			return false;
		}
	}

	private bool	Task_StartDrawController( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
	{
		lock( this ) {
			if( m_controller == null ) {
				return false;
			}
			// With pad drawing disabled the pad is hidden once the touch ends, and this task keeps
			// waiting instead of handing off.
			if( !m_controlPadGraphicsEnable ) {
				if( !m_controller.IsAreaTouched() && m_padView != null ) {
					m_padView.SetGraphicsEnable( false );
				}
				return false;
			}

			if( !m_controller.IsAreaTouched() ) {
				return false;
			}

			if( m_padView != null ) {
				m_padView.SetGraphicsEnable( true );
			}
			m_taskManager.Add( (int)TASK_TYPE.DROW_CONTROLLER, Task_UpdateDrawController, null, false );
			return true;
		}
	}

	private bool	Task_UpdateDrawController( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
	{
		lock( this ) {
			if( m_controller == null ) {
				return false;
			}

			// On release the pad is hidden and DROW_CONTROLLER goes back to
			// Task_StartDrawController.
			if( !m_controller.IsAreaTouched() ) {
				if( m_padView != null ) {
					m_padView.SetGraphicsEnable( false );
				}
				m_taskManager.Add( (int)TASK_TYPE.DROW_CONTROLLER, Task_StartDrawController, null, false );
				return true;
			}

			return false;
		}
	}

	private bool	Task_StartDrawBorderView( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
	{
		lock( this ) {
			// 他処理から無効化された場合でもくっついてこないようにする
			if( nExecNum == 1 && m_controlBorderView != null ) {
				m_controlBorderView.SetGraphicsEnable( false );
				if( m_controlView != null ) {
					m_controlView.SetGraphicsColor( Color.white );
				}
			}

			if( m_controller == null || !m_controller.IsAreaTouched() ) {
				return false;
			}
			
			Vector2 inputAreaRatio = m_controller.GetInputAreaRatio();
			// Either axis reaching its threshold is enough: ratio (0.96, 0.1) passes on x, while
			// (0.5, 0.89) is below both and keeps waiting.
			if( Mathf.Abs( inputAreaRatio.x ) < BORDER_ENABLE_RATIO.x
				&& Mathf.Abs( inputAreaRatio.y ) < BORDER_ENABLE_RATIO.y ) {
				return false;
			}

			if( m_controlBorderView != null ) {
				m_controlBorderView.SetGraphicsEnable( true );
			}
			if( m_controlView != null ) {
				// The arrow is red while the border is shown and white again when it is hidden.
				m_controlView.SetGraphicsColor( Color.red );
			}
			m_taskManager.Add( (int)TASK_TYPE.DROW_BORDER, Task_UpdateDrawBorderView, null, false );
			return true;
		}
	}

	private bool	Task_UpdateDrawBorderView( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
	{
		lock( this ) {
			if( m_controller == null ) {
				return false;
			}

			Vector2 inputAreaRatio = m_controller.GetInputAreaRatio();
			// Ends on release or once both axes fall back below the thresholds, resetting border
			// direction and arrow colour before swapping back to the start task.
			if( !m_controller.IsTouched()
				|| ( Mathf.Abs( inputAreaRatio.x ) < BORDER_ENABLE_RATIO.x
					&& Mathf.Abs( inputAreaRatio.y ) < BORDER_ENABLE_RATIO.y ) ) {
				if( m_controlBorderView != null ) {
					m_controlBorderView.SetGraphicsEnable( false );
					m_controlBorderView.SetDir( Vector2.zero );
				}
				if( m_controlView != null ) {
					m_controlView.SetGraphicsColor( Color.white );
				}
				m_taskManager.Add( (int)TASK_TYPE.DROW_BORDER, Task_StartDrawBorderView, null, false );
				return true;
			}

			// 移動量
			if( m_controlBorderView != null ) {
				// While held past the threshold the border follows the current ratio every frame.
				m_controlBorderView.SetDir( inputAreaRatio );
			}
			return false;
		}
	}

	/// <summary>
	/// コントローラータイプ変更
	/// </summary>
	/// <param name="tThis">管理ID</param>
	/// <param name="nExecNum">実行回数</param>
	/// <param name="fExecSec">実行時間</param>
	/// <param name="tParam">引数</param>
	private bool	Task_ChangeController( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
	{
		lock( this ) {
			// パラメータチェック
			if( tParam == null ) {
				// A null parameter ends the task with no change; a missing anchor object returns
				// false instead.
				return true;
			}
			if( m_controllerObject == null ) {
				return false;
			}

			// 入力方法選択
			INPUT_TYPE inputType = (INPUT_TYPE)(int)tParam;
			// Same type with a built controller is a no-op, so a new sensitivity does not rebuild
			// unless the type changes.
			if( m_controller != null && inputType == m_controllerType ) {
				return true;
			}

			ResourceManager	resourceManager	= BomGameEngine.GetInstance().GetResourceManager();
			GameObject		assetPrefab		= null;			// ビュー表示アセット
			Camera camera = BomGameEngine.GetInstance().GetGameCamera();

			// 入力方式 - ジョイスティック
			Rect rect = new Rect( 0.0f, 0.0f, 0.7f, 1 );
			// Every controller gets the same viewport area: the left 70% of the width over the
			// full height.
			switch( inputType ) {
			default:
				// FIX_BUTTON and any other value build nothing and leave controller, type and
				// tasks unchanged.
				return true;
			case INPUT_TYPE.JOYSTICK:
				{
					// ほぼ最低感度の値-1.0 ～ 1.0: 最低感度 -> 標準 -> 最高感度
					float	factor		= 1.0f - m_inputSensitivity + 0.5f;
					// factor is 1.5 minus sensitivity, squared only above 1: sensitivity 0 gives
					// 2.25 (flick 67.5, response 112.5), 0.5 gives 1.0 (30, 50), 1 gives 0.5 (15,
					// 25).
					if( 1 < factor) {
						factor *= factor;
					}
					float	sensityF	= 30f * factor;	// フリック判定
					float	sensityC	= 50f * factor;	// コントローラー反応
					VirtualJoystick joystick = new VirtualJoystick( camera, m_controllerObject, rect );
					joystick.SetParam( new VirtualController.Param( 4, sensityF, sensityC ) );
					// 操作オブジェクト登録
					m_controller = joystick;

					// 既にビュー生成済みなら破棄
					if( m_padView != null ) {
						m_padView.DestroyUnitGameObject();
					}

					// ビュー生成
					assetPrefab = (GameObject)resourceManager.LoadAsset(
						BomType.ASSET_BUNDLES.GIMMICK.GetPrefabPath( "ControllerJyoyStickView" ) );
					// Every type except MOVE_PAD uses the joystick view prefab, bound to the new
					// controller.
					GameObject viewObj	= CreatePadView( assetPrefab );
					ControllerJoyStickView	view= viewObj.GetComponent<ControllerJoyStickView>();
					view.SetController( joystick, 0 );
					m_padView = view;


					// 当たり判定ビュー生成
					if( m_controlBorderView == null ) {
						GameObject		controlBorderPrefab	= (GameObject)resourceManager.LoadAsset(
							BomType.ASSET_BUNDLES.GIMMICK.GetPrefabPath( "ControlBorderView" ) );
						GameObject		controlBorderObject	= InstantiateChild( controlBorderPrefab, gameObject );
						m_controlBorderView = controlBorderObject.GetComponent<Gleam>();
						m_controlBorderView.SetGraphicsEnable( false );
					}
				}
				break;
			case INPUT_TYPE.FIX_JOYSTICK :
				{
					// ほぼ最低感度の値-1.0 ～ 1.0: 最低感度 -> 標準 -> 最高感度
					float	factor		= 1.0f - m_inputSensitivity + 0.5f;
					if( 1 < factor) {
						factor *= factor;
					}
					float	sensityF	= 30f * factor;	// フリック判定
					float	sensityC	= 50f * factor;	// コントローラー反応
					// Same setup as JOYSTICK, but built on a VirtualFixJoystick.
					VirtualFixJoystick joystick = new VirtualFixJoystick( camera, m_controllerObject, rect );
					joystick.SetParam( new VirtualController.Param( 4, sensityF, sensityC ) );
					// 操作オブジェクト登録
					m_controller = joystick;

					// 既にビュー生成済みなら破棄
					if( m_padView != null ) {
						m_padView.DestroyUnitGameObject();
					}

					// ビュー生成
					assetPrefab = (GameObject)resourceManager.LoadAsset(
						BomType.ASSET_BUNDLES.GIMMICK.GetPrefabPath( "ControllerJyoyStickView" ) );
					GameObject viewObj	= CreatePadView( assetPrefab );
					ControllerJoyStickView	view= viewObj.GetComponent<ControllerJoyStickView>();
					view.SetController( joystick, 0 );
					m_padView = view;


					// 当たり判定ビュー生成
					if( m_controlBorderView == null ) {
						GameObject		controlBorderPrefab	= (GameObject)resourceManager.LoadAsset(
							BomType.ASSET_BUNDLES.GIMMICK.GetPrefabPath( "ControlBorderView" ) );
						GameObject		controlBorderObject	= InstantiateChild( controlBorderPrefab, gameObject );
						m_controlBorderView = controlBorderObject.GetComponent<Gleam>();
						m_controlBorderView.SetGraphicsEnable( false );
					}
				}
				break;
			case INPUT_TYPE.MOVE_JOYSTICK :
				{
					// ほぼ最低感度の値-1.0 ～ 1.0: 最低感度 -> 標準 -> 最高感度
					float	factor		= 1.0f - m_inputSensitivity + 0.5f;
					if( 1 < factor) {
						factor *= factor;
					}
					// 基本値
					float	sensityF	= 30f * factor;	// フリック判定
					float	sensityC	= 50f * factor;	// コントローラー反応

					// パッド位置
					UIComponent pad = BomGameEngine.GetCommonWork().GameUI.GetReference<UIComponent>( "Pad" );
					// The anchor moves to the centre of the UI element named Pad only when its
					// world rect has a positive size.
					if( pad != null ) {
						Rect rectWorld = pad.GetWorldRect( camera );
						if( 0 < rectWorld.width && 0 < rectWorld.height ) {
							m_controllerObject.transform.position = rectWorld.center;
						}
					}

					// 指定位置にジョイスティックを描画しドラッグ操作を行う
					VirtualMovePad movePad = new VirtualMovePad( camera, m_controllerObject, rect );
					movePad.SetParam( new VirtualController.Param( 4, sensityF, sensityC ) );
					// This type uses a fixed collision radius of 150.
					movePad.SetMoveCollisionRadius( 150f );
					// 操作オブジェクト登録
					m_controller = movePad;

					// 既にビュー生成済みなら破棄
					if( m_padView != null ) {
						m_padView.DestroyUnitGameObject();
					}

					// ビュー生成
					assetPrefab = (GameObject)resourceManager.LoadAsset(
						BomType.ASSET_BUNDLES.GIMMICK.GetPrefabPath( "ControllerJyoyStickView" ) );
					GameObject viewObj	= CreatePadView( assetPrefab );
					ControllerJoyStickView	view= viewObj.GetComponent<ControllerJoyStickView>();
					view.SetController( movePad, 0 );
					m_padView	= view;

					if( m_controlBorderView == null ) {
						GameObject		controlBorderPrefab	= (GameObject)resourceManager.LoadAsset(
							BomType.ASSET_BUNDLES.GIMMICK.GetPrefabPath( "ControlBorderView" ) );
						GameObject		controlBorderObject	= InstantiateChild( controlBorderPrefab, gameObject );
						m_controlBorderView = controlBorderObject.GetComponent<Gleam>();
						m_controlBorderView.SetGraphicsEnable( false );
					}
				}
				break;
			case INPUT_TYPE.MOVE_PAD:
				{
					// ほぼ最低感度の値0.5 ～ 1.2: 最低感度 -> 標準 -> 最高感度
					float factor = m_inputSensitivity * 0.7f + 0.5f;
					// factor is 0.7 times sensitivity plus 0.5, halved under 1000 pixels of screen
					// height: sensitivity 1 at 1080 gives 1.2 (flick 36, response 360), at 720
					// gives 0.6 (18, 180).
					if( Screen.height < 1000 ) {
						factor *= 0.5f;
					}
					// 基本値
					float sensityF = 30f * factor;	// フリック判定
					float sensityC = 300f * factor;	// コントローラー反応

					// パッド位置
					UIComponent pad = BomGameEngine.GetCommonWork().GameUI.GetReference<UIComponent>( "Pad" );
					if( pad != null ) {
						Rect rectWorld = pad.GetWorldRect( camera );
						if( 0 < rectWorld.width && 0 < rectWorld.height ) {
							m_controllerObject.transform.position = rectWorld.center;
						}
					}

					// 指定位置に方向キーを描画しタップ操作を行う
					VirtualMovePad movePad = new VirtualMovePad( camera, m_controllerObject, rect );
					movePad.SetParam( new VirtualController.Param( 4, sensityF, sensityC ) );
					// Here the collision radius equals the response value, so it grows with
					// sensitivity.
					movePad.SetMoveCollisionRadius( sensityC );
					// 操作オブジェクト登録
					m_controller = movePad;

					// 既にビュー生成済みなら破棄
					if( m_padView != null ) {
						m_padView.DestroyUnitGameObject();
					}

					// ビュー生成
					assetPrefab = (GameObject)resourceManager.LoadAsset(
						BomType.ASSET_BUNDLES.GIMMICK.GetPrefabPath( "ControllerPadView" ) );
					GameObject	viewObj = CreatePadView( assetPrefab );
					ControllerPadView		view	= viewObj.GetComponent<ControllerPadView>();
					// The pad view gets factor * 6, e.g. 7.2 for factor 1.2.
					view.SetController( movePad, false, factor * 6f);
					m_padView	= view;

					if( m_controlBorderView == null ) {
						GameObject		controlBorderPrefab	= (GameObject)resourceManager.LoadAsset(
							BomType.ASSET_BUNDLES.GIMMICK.GetPrefabPath( "ControlBorderView" ) );
						GameObject		controlBorderObject	= InstantiateChild( controlBorderPrefab, gameObject );
						m_controlBorderView = controlBorderObject.GetComponent<Gleam>();
						m_controlBorderView.SetGraphicsEnable( false );
					}
				}
				break;
			}

			// メンバ変数のコントローラーを変更
			m_controllerType = inputType;

			// テイキ処理をリセット
			Reset();

			// By now m_controllerType holds the new type and Reset has replaced every category,
			// this one included, with the base tasks for it.
			return true;
		}
	}

	/// <summary>
	/// コントロールビュー生成
	/// </summary>
	/// <param name="tThis">管理ID</param>
	/// <param name="nExecNum">実行回数</param>
	/// <param name="fExecSec">実行時間</param>
	/// <param name="tParam">引数</param>
	private bool	Task_CreateControlView( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
	{
		lock( this ) {
			// Waits for a controller; runs after each Reset, so the single arrow view is rebound
			// to the current controller and hidden each time.
			if( m_controller == null ) {
				return false;
			}

			if( m_controlView == null ) {
				ResourceManager	resourceManager	= BomGameEngine.GetInstance().GetResourceManager();
				GameObject		controlView		= (GameObject)resourceManager.LoadAsset(
					BomType.ASSET_BUNDLES.GIMMICK.GetPrefabPath( "ControlArrowView" ) );
				GameObject		controlViewObj	= InstantiateChild( controlView, gameObject );
				// Searched in children, so the component may sit below the instantiated root.
				m_controlView = controlViewObj.GetComponentInChildren<ControlArrowView>();
			}
			m_controlView.SetController( m_controller );
			m_controlView.SetGraphicsEnable( false );
			
			return true;
		}
	}
}

}
