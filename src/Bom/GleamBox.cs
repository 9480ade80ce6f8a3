/*
 * Puts an evenly glowing box effect on a game unit: Awake centers a quad primitive on the unit's
 * graphics object and gives it a material from the Bom/GleamBox shader. Update runs the INITIALIZE
 * slot alone until it is empty. Then, unless paused, it runs the color, scale and position
 * animation slots and, last, the parameter-update slot. Setters and animations only change fields,
 * and nothing reaches the material until Task_Initialize has added Task_UpdateParam, which copies
 * them every frame.
 */
using UnityEngine;
using LORBERIA;

namespace Bom{
/* ************************************************ */
/*! GleamBox
 *   @brief 全体を均等に光る箱エフェクト
 *   @date 2016.04.06
 */
/* ************************************************ */
public class GleamBox : UnitEffect{

	private Renderer m_renderer;				//! レンダラ
	private Material m_effectMaterial;			//! エフェクトマテリアル
	private GameObject m_effectObject;			//! エフェクト用オブジェクト

	[SerializeField] 
	private Color m_color = Color.white;		//! エフェクト色
	[SerializeField] 
	private float m_alphaMin = 0.4f;			//! アルファ値最小値
	[SerializeField] 
	private float m_alphaMax = 1.0f;			//! アルファ値最大値
	[SerializeField] 
	private float m_speed = 3.5f;				//! エフェクト速度
	[SerializeField] 
	private float m_size = 0.5f;				//! エフェクトサイズ
	[SerializeField] 
	private float m_frameSize = 0.2f;			//! エフェクトフレームサイズ

	private TaskManager m_taskManager = new TaskManager(10, 50, 1000);
	/// <summary>
	/// Update executes slots 1 through MAX_NUM - 1 in declaration order, so an animated color is
	/// already stored when UPDATE_PARAM writes the material in that frame.
	/// </summary>
	private enum TASK_TYPE{
		INITIALIZE = 0,
		COLOR_ANIM,			//! 色演出
		SCALE_ANIM,			//! サイズ演出
		POSITION_ANIM,		//! 座標演出
		UPDATE_PARAM,		//! パラメータ更新
		MAX_NUM
	}

	//! 初期化
	protected override void Awake(){

		base.Awake();
		
		//! エフェクト用オブジェクトの作成
		m_effectObject = GameObject.CreatePrimitive(PrimitiveType.Quad);
		
		//! 立方体描画用オブジェクト取得
		GameObject cubeObject = GetUnitGraphics2DObject();
			
		//! 立方体描画用オブジェクトを親に指定
		m_effectObject.transform.parent = cubeObject.transform;
		// Local position zero is set after parenting, which centers the quad on the graphics
		// object. There is no fallback parent, so GetUnitGraphics2DObject must return an object
		// here.
		m_effectObject.transform.localPosition = Vector3.zero;
		
		//! レンダラ取得
		m_renderer = m_effectObject.GetComponent<Renderer>();

		
		//! レンダラが設定されているか確認
		if( m_renderer != null ){
			
			//! シェーダを取得
			Shader shader = Shader.Find("Bom/GleamBox");
			
			//! マテリアルを作成
			if( shader != null ){
				
				//! マテリアルの作成
				m_effectMaterial = new Material(shader);
				
				//! レンダラにマテリアルを設定
				m_renderer.material = m_effectMaterial;
				
				//! パラメータ設定
				SetColor(m_color);
				SetSize(m_size);
				SetAlpha(m_alphaMin, m_alphaMax);
				SetSpeed(m_speed);
			}
		}
		
		//! マテリアルが設定されているか確認
		if( m_effectMaterial == null ){
			// Without a renderer or the shader no material exists, and the unit removes its own
			// GameObject.
			Destroy(gameObject);
		}

		//! 初期化
		m_taskManager.Add((int)TASK_TYPE.INITIALIZE, Task_Initialize);
	}

	//! 更新
	protected override void Update(){

		base.Update();

		//! 初期化
		if( !m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE) ){
			m_taskManager.Execute((int)TASK_TYPE.INITIALIZE);
			// Until the initialize slot is empty, each frame runs only that task and returns
			// before the pause check.
			return;
		}

		//! ポーズ確認
		if( IsPause() ){
			// While paused, neither animations nor material updates run.
			return;
		}

		//! タスク
		int nTaskNum = (int)TASK_TYPE.MAX_NUM;
		for( int i = (int)TASK_TYPE.INITIALIZE+1; i < nTaskNum; ++i ){
			m_taskManager.Execute(i);
		}
	}

	//! リセット
	public override void ResetGameUnit(){

		//! 基本クラスのリセット
		base.ResetGameUnit();

		//! タスククリア
		m_taskManager.RemoveAll();

		//! エフェクト初期化
		if( m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE) ){
			// RemoveAll also dropped UPDATE_PARAM; Task_Initialize re-adds it only when
			// IsInitialized() is false after the base reset.
			m_taskManager.Add((int)TASK_TYPE.INITIALIZE, Task_Initialize);
		}
	}

	
	//! 色を設定
	public void SetColor(Color color){
		// Only stores the color; Task_UpdateParam passes it to the material once initialization
		// has finished.
		m_color = color;
	}
	//! 色を取得
	public Color GetColor(){
		// During a color animation this returns the current blended color, not the target.
		return m_color;
	}
	
	//! エフェクトのサイズを設定
	public void SetSize(float size){
		m_size = size;
	}

	//! エフェクトのフレームサイズを設定
	public void SetFrameSize(float size){
		m_frameSize = size;
	}

	//! アルファの設定
	public void SetAlpha(float min, float max){
		m_alphaMin = min;
		m_alphaMax = max;
	}
	
	//! 速度の設定
	public void SetSpeed(float speed){
		m_speed = speed;
	}
	
	//! 色演出開始
	public void StartColorAnimation(Color color, float time){
		
		// Requests made while a color animation runs are dropped, not queued.
		if( !m_taskManager.IsEmpty((int)TASK_TYPE.COLOR_ANIM) ){
			return;
		}
		// The boxed struct is cast back to ColorAnimParam inside Task_ColorAnimation.
		m_taskManager.Add((int)TASK_TYPE.COLOR_ANIM, Task_ColorAnimation, new ColorAnimParam(color, time));
	}
	//! サイズ演出開始
	public void StartScaleAnimation(Vector3 scale, float time){
		
		if( !m_taskManager.IsEmpty((int)TASK_TYPE.SCALE_ANIM) ){
			return;
		}
		m_taskManager.Add((int)TASK_TYPE.SCALE_ANIM, Task_ScaleAnimation, new ScaleAnimParam(scale, time));
	}
	//! 座標演出開始
	public void StartPositionAnimation(Vector3 pos, float time){
		
		if( !m_taskManager.IsEmpty((int)TASK_TYPE.POSITION_ANIM) ){
			return;
		}
		m_taskManager.Add((int)TASK_TYPE.POSITION_ANIM, Task_PositionAnimation, new PositionAnimParam(pos, time));
	}
	//! 演出中か
	public bool IsAnimationed(){
		
		return !m_taskManager.IsEmpty((int)TASK_TYPE.COLOR_ANIM)
			|| !m_taskManager.IsEmpty((int)TASK_TYPE.SCALE_ANIM)
			|| !m_taskManager.IsEmpty((int)TASK_TYPE.POSITION_ANIM) == true;
	}
	
	
	private struct ColorAnimParam{
		
		public Color color;
		public float time;
		
		public ColorAnimParam(Color c, float t){
			color = c;
			time = t;
		}
	}
	
	private struct ScaleAnimParam{
		
		public Vector3 scale;
		public float time;
		
		public ScaleAnimParam(Vector3 s, float t){
			scale = s;
			time = t;
		}
	}
	
	private struct PositionAnimParam{
		
		public Vector3 pos;
		public float time;
		
		public PositionAnimParam(Vector3 p, float t){
			pos = p;
			time = t;
		}
	}
	
	//! 初期化
	private bool Task_Initialize(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam){
		
		//! 初期化済みか確認
		if( IsInitialized() ){
			return true;
		}
		
		//! 共通処理クラスが生成されているか確認
		CommonWork commonWork = BomGameEngine.GetCommonWork();
		if( commonWork == null || m_effectMaterial == null){
			// Reports the task unfinished while CommonWork or the material is missing, so Update
			// retries next frame.
			return false;
		}
		
		//! パラメータ更新
		m_taskManager.Add((int)TASK_TYPE.UPDATE_PARAM, Task_UpdateParam);
		
		//! 初期化完了
		InitializeFinished();
		
		return true;
	}
	
	//! パラメータ更新
	private bool Task_UpdateParam(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam){
 
		// Property names must match those the Bom/GleamBox shader declares.
		m_effectMaterial.SetColor("_Tint", m_color);
		m_effectMaterial.SetFloat("_MaxAlpha", m_alphaMax);
		m_effectMaterial.SetFloat("_MinAlpha", m_alphaMin);
		m_effectMaterial.SetFloat("_Speed", m_speed);
		m_effectMaterial.SetFloat("_Size", m_size);
		m_effectMaterial.SetFloat("_FrameSize", m_frameSize);

		// Always false, so the material is refreshed every frame.
		return false;
	}
	//! 色演出
	private bool Task_ColorAnimation(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam){
		
		if( tParam == null ){
			return true;
		}
		
		ColorAnimParam animParam = (ColorAnimParam)tParam;
		if( nExecNum == 1 ){
			// The first execution stores the start color, which stays fixed while m_color changes
			// frame by frame.
			m_taskManager.SetLocalData(tThis, m_color);
		}
		Color baseColor = (Color)m_taskManager.GetLocalData(tThis);
		
		// Example: time 0.5 and 0.25 seconds elapsed give valTime 0.5; at 0.5 seconds or later,
		// the target color is set and the task returns true.
		float valTime = fExecSec / animParam.time;
		if( 1.0f <= valTime ){
			SetColor(animParam.color);
			return true;
		}
		
		float val = Mathf.Sin(valTime * Math2D.R_PI_H);
		
		float r = baseColor.r + (animParam.color.r - baseColor.r) * val;
		// g here holds the blue blend and b the green; passing them as (r, b, g, a) puts each
		// blend back in its own channel.
		float g = baseColor.b + (animParam.color.b - baseColor.b) * val;
		float b = baseColor.g + (animParam.color.g - baseColor.g) * val;
		float a = baseColor.a + (animParam.color.a - baseColor.a) * val;
		
		SetColor(new Color(r, b, g, a));
		
		return false;
	}
	//! サイズ演出
	private bool Task_ScaleAnimation(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam){
		
		if( tParam == null ){
			return true;
		}
		
		ScaleAnimParam animParam = (ScaleAnimParam)tParam;
		if( nExecNum == 1 ){
			// Scales the unit's own transform from the scale saved on the first execution.
			m_taskManager.SetLocalData(tThis, transform.localScale);
		}
		Vector3 scale = (Vector3)m_taskManager.GetLocalData(tThis);
		
		float valTime = fExecSec / animParam.time;
		if( 1.0f <= valTime ){
			transform.localScale = animParam.scale;
			return true;
		}
		
		float val = Mathf.Sin(valTime * Math2D.R_PI_H);
		
		transform.localScale = scale + (animParam.scale - scale) * val;
		
		return false;
	}
	//! 座標演出
	private bool Task_PositionAnimation(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam){
		
		if( tParam == null ){
			return true;
		}
		
		PositionAnimParam animParam = (PositionAnimParam)tParam;
		if( nExecNum == 1 ){
			// Moves the unit's world position from the position saved on the first execution.
			m_taskManager.SetLocalData(tThis, transform.position);
		}
		Vector3 basePos = (Vector3)m_taskManager.GetLocalData(tThis);
		
		float valTime = fExecSec / animParam.time;
		if( 1.0f <= valTime ){
			transform.position = animParam.pos;
			return true;
		}
		
		float val = Mathf.Sin(valTime * Math2D.R_PI_H);
		
		transform.position = basePos + (animParam.pos - basePos) * val;
		
		return false;
	}
}

}
