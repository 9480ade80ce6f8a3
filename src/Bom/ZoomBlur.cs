/*
 * Renders a zoom blur on a quad using the "Bom/ZoomBlur" shader and destroys its object if the
 * material cannot be made. Work runs as tasks: the initialization task sizes the quad to the
 * camera view and then queues a task that writes m_center and m_strength to the material every
 * frame. The animation tasks ease strength or center toward targets over a given time. The setters
 * only store fields; the material changes on the next run of the update task. ResetGameUnit drops
 * all tasks and queues initialization again.
 */
using UnityEngine;
using System;
using LORBERIA;

namespace Bom
{
public class ZoomBlur : UnitEffect
{
	public ZoomBlur() : base() {}

	protected override void Awake()
	{
		base.Awake();

		// エフェクト用のプリミティブを生成
		m_effectObject = GameObject.CreatePrimitive( PrimitiveType.Quad );
		GameObject graphic = GetUnitGraphics2DObject();
		m_effectObject.transform.parent = graphic.transform;
		m_effectObject.transform.localPosition = Vector3.zero;

		// マテリアルを作成し、設定を適用
		m_renderer = m_effectObject.GetComponent< Renderer >();
		if( m_renderer != null )
		{
			Shader shader = Shader.Find( "Bom/ZoomBlur" );
			if( shader != null )
			{
				m_effectMaterial = new Material( shader );
				m_renderer.material = m_effectMaterial;

				SetBlurCenterPosition( m_center );
				SetBlurStrength( m_strength );
			}
		}

		// マテリアルの生成に失敗した場合
		if( m_effectMaterial == null )
		{
			// The object is destroyed this way even though the initialization task below is still
			// queued.
			Destroy( gameObject );
		}

		// 初期化タスクを生成
		m_taskManager.Add(
			(int)TASK_TYPE.INITIALIZE,
			Task_Initialize
		);
	}

	protected override void Update()
	{
		base.Update();

		//-----------------
		// 初期化タスクが残っていれば実行
		if( ! m_taskManager.IsEmpty( (int)TASK_TYPE.INITIALIZE ) )
		{
			// Initialization runs before the pause check, and other tasks wait until it has
			// finished.
			m_taskManager.Execute( (int)TASK_TYPE.INITIALIZE );
			return;
		}

		// Pause状態の場合は処理を行わない
		if( IsPause() ){ return; }

		//-----------------
		// タスク処理

		for( int i = (int)TASK_TYPE.MAX_NUM, j = 1; j < i; ++j )
		{
			// Runs slots in enum order (strength animation, center animation, then parameter
			// update), so values animated this frame reach the material in the same frame.
			m_taskManager.Execute( j );
		}
	}

	public override void ResetGameUnit()
	{
		base.ResetGameUnit();

		// タスクをすべて破棄
		m_taskManager.RemoveAll();

		// 初期化タスクがなければ生成
		if( m_taskManager.IsEmpty( (int)TASK_TYPE.INITIALIZE ) )
		{
			// 初期化タスクを生成
			m_taskManager.Add(
				(int)TASK_TYPE.INITIALIZE,
				Task_Initialize
			);
		}
	}

	//----------------
	// 各エフェクト関数

	// ブラーの強度を設定する関数
	public void SetBlurStrength( float strength )
	{
		m_strength = strength;
	}

	// ブラーの中心位置を指定する関数
	public void SetBlurCenterPosition( Vector2 pos )
	{
		m_center = pos;
	}

// ////////////////////////////////////////////////////////////
// 外部から呼び出せる関数の成形部分
// ////////////////////////////////////////////////////////////
	// ブラーの強度のアニメーション処理を開始
	public void StartStrengthAnimation( float targetStrength, float time )
	{
		// 強度アニメーションタスクがあれば、破棄しない
		if( ! m_taskManager.IsEmpty( (int)TASK_TYPE.STRENGTH_ANIM ) ){ return; }

		// アニメーションタスクを生成
		m_taskManager.Add(
			(int)TASK_TYPE.STRENGTH_ANIM,
			Task_StrengthAnimation,
			new StrengthParam( targetStrength, time )
		);
	}

	// ブラーの中心位置のアニメーション処理を開始
	public void StartCenterAnimation( Vector2 targetCenter, float time )
	{
		// 中心点アニメーションタスクがあれば、破棄しない
		if( ! m_taskManager.IsEmpty( (int)TASK_TYPE.CENTER_ANIM ) ){ return; }

		// アニメーションタスクを生成
		m_taskManager.Add(
			(int)TASK_TYPE.CENTER_ANIM,
			Task_CenterAnimation,
			new CenterAnimParam( targetCenter, time )
		);
	}

	// 強度アニメーション終了フラグを取得
	public bool IsAnimationed()
	{
		// Tracks only the strength animation; a running center animation does not affect the
		// result.
		return m_taskManager.IsEmpty( (int)TASK_TYPE.STRENGTH_ANIM ) == true;
	}

	//----------------
	// タスク関数

	// 初期化タスク
	private bool Task_Initialize( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
	{
		// 初期化済みならば処理しない
		if( IsInitialized() ){ return true; }

		CommonWork common = BomGameEngine.GetCommonWork();
		// Returning false keeps the task queued, so initialization is retried next frame.
		if( common == null || m_effectMaterial == null ){ return false; }

		// カメラの座標を取得し、ブラーオブジェクト生成位置を求める
		Camera cam = BomGameEngine.GetInstance().GetGameCamera();

		Vector2 LeftUp = cam.ViewportToWorldPoint( new Vector3( 0.0f, 1.0f, 0.0f ) );
		Vector2 RightDown = cam.ViewportToWorldPoint( new Vector3( 1.0f, 0.0f, 0.0f ) );
		// Example: if the view spans x -8..8 and y -5..5, LeftUp is (-8,5), RightDown is (8,-5),
		// and size is (16,10). The quad is then centred at (0,0) with scale (16,-10,1), where the
		// negative y flips it vertically.
		Vector2 size = new Vector2( RightDown.x - LeftUp.x, LeftUp.y - RightDown.y );

		transform.position = new Vector3( LeftUp.x + (size.x / 2.0f), RightDown.y + (size.y / 2.0f), transform.position.z );
		transform.localScale = new Vector3( size.x, -size.y, 1.0f );

		// 更新タスクをセット
		m_taskManager.Add(
			(int)TASK_TYPE.UPDATE_PARAM,
			Task_UpdateParam
		);

		/////////////// 終了

		InitializeFinished();

		return true;
	}

	// パラメータ更新タスク
	private bool Task_UpdateParam( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
	{
		// マテリアルのパラメータを更新
		m_effectMaterial.SetVector( "_Pos", m_center );
		m_effectMaterial.SetFloat( "_Strength", m_strength );

		// Always returns false, so the parameter task runs for the life of the effect.
		return false;
	}

	// ブラーの強度のアニメーションタスク
	private bool Task_StrengthAnimation( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
	{
		// 引数がなければ処理を行わない
		if( tParam == null ){ return true; }
		StrengthParam param = (StrengthParam)tParam;

		// 初回は現在のブラー強度の情報をタスクに記憶
		if( nExecNum == 1 )
		{
			// Stores the starting strength on the first run; later runs interpolate from this
			// value rather than from the changing field.
			m_taskManager.SetLocalData( tThis, m_strength );
		}

		// ブラーの強度を取得
		float nowStrength = (float)m_taskManager.GetLocalData( tThis );

		// アニメーションの正規化時間を計算
		float t = fExecSec / param.time;
		// Once elapsed time reaches param.time, the strength snaps to the target and the task
		// ends.
		if( 1.0f <= t )
		{
			SetBlurStrength( param.strength );
			return true;
		}

		// アニメーション用の EaseInOut 計算式
		float et = Mathf.Sin( t * Math2D.R_PI_H );
		// Example: start 0.1, target 0.5 and curve value e give 0.1 + 0.4 × e.
		SetBlurStrength( nowStrength + ((param.strength - nowStrength) * et) );

		return false;
	}

	// ブラーの中心位置のアニメーションタスク
	private bool Task_CenterAnimation( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
	{
		// 引数がなければ処理を行わない
		if( tParam == null ){ return true; }
		CenterAnimParam param = (CenterAnimParam)tParam;

		// 初回は現在の中心点の情報をタスクに記憶
		if( nExecNum == 1 )
		{
			// Stores the starting center on the first run; the same interpolation as the strength
			// task then applies per component.
			m_taskManager.SetLocalData( tThis, m_center );
		}

		// ブラーの中心点を取得
		Vector2 nowCenter = (Vector2)m_taskManager.GetLocalData( tThis );

		// アニメーションの正規化時間を計算
		float t = fExecSec / param.time;
		if( 1.0f <= t )
		{
			SetBlurCenterPosition( param.center );
			return true;
		}

		// アニメーション用の EaseInOut 計算式
		float et = Mathf.Sin( t * Math2D.R_PI_H );
		SetBlurCenterPosition( nowCenter + ((param.center - nowCenter) * et) );

		return false;
	}

// ////////////////////////////////////////////////////////////
// member data
// ////////////////////////////////////////////////////////////

	// エフェクト描画用のオブジェクト
	private Renderer m_renderer;
	private Material m_effectMaterial;
	private GameObject m_effectObject;

	// インスペクタから設定する情報
	[SerializeField] private Vector2 m_center = new Vector2( 0.5f, 0.5f );
	[SerializeField] private float m_strength = 0.1f;

	// 処理の列挙
	private enum TASK_TYPE
	{
		INITIALIZE,
		STRENGTH_ANIM,
		CENTER_ANIM,
		UPDATE_PARAM,

		MAX_NUM,
	};

	// 引数用の構造体
	private struct StrengthParam
	{
		public StrengthParam( float pow, float t ){ strength = pow; time = t; }

		public float strength;
		public float time;
	};

	// 引数用の構造体
	private struct CenterAnimParam
	{
		public CenterAnimParam( Vector2 c, float t ){ center = c; time = t; }

		public Vector2 center;
		public float time;
	};

	// タスク実行用管理オブジェクト
	private TaskManager m_taskManager = new TaskManager( 10, 50, 1000 );
}
}
