/*
 * Draws a glow over a game unit on a quad primitive whose material comes from the Bom/GleamBox
 * shader. Update runs the INITIALIZE slot alone until it is empty. Then, unless paused, it runs
 * the color, scale and position animation slots and, last, the parameter-update slot. Setters and
 * animations only change fields. The material and the quad's viewport-fitted placement follow when
 * Task_UpdateParam runs, and Task_Initialize adds that task once CommonWork and the material
 * exist.
 */
using UnityEngine;
using LORBERIA;

namespace Bom{
/* ************************************************ */
/*! Gleam
 *   @brief ゲーム画面をキラリと演出するエフェクト
 *   @date 2016.01.16
 */
/* ************************************************ */
public class Gleam : UnitEffect{

	private Renderer m_renderer;				//! レンダラ
	private Material m_effectMaterial;			//! エフェクトマテリアル
	private GameObject m_effectObject;			//! エフェクト用オブジェクト

	[SerializeField] 
	private Color m_color = Color.red;			//! エフェクト色
	[SerializeField] 
	private float m_alphaMin = 0.5f;			//! アルファ値最小値
	[SerializeField] 
	private float m_alphaMax = 1.0f;			//! アルファ値最大値
	[SerializeField] 
	private float m_speed = 3.0f;				//! エフェクト速度
	[SerializeField] 
	private float m_size = 0.8f;				//! エフェクトサイズ
	[SerializeField] 
	private float m_frameSize = 0.3f;			//! エフェクトフレームサイズ
	[SerializeField] 
	private Vector2 m_dir = new Vector2(0.0f,0.0f);	//! 光源の方向
	[SerializeField] 
	private Rect m_quadViewportRect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);	//! 四角形描画のビューポート座標

	private TaskManager m_taskManager = new TaskManager(10, 50, 1000);
	/// <summary>
	/// Update runs slots 1 to MAX_NUM - 1 in this order, so the animations change m_color before
	/// UPDATE_PARAM copies it to the material in the same frame; new slots belong before MAX_NUM.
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
	protected override void Start(){

		base.Start();

		//! エフェクト用オブジェクトの作成
		m_effectObject = GameObject.CreatePrimitive(PrimitiveType.Quad);

		//! 四角形描画用オブジェクト取得
		GameObject quadObject = GetUnitGraphics2DObject();

		//! 四角形描画用オブジェクトを親に指定
		if( quadObject == null ){
			m_effectObject.transform.parent = gameObject.transform;

		}else{
			m_effectObject.transform.parent = quadObject.transform;
		}
		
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
			Destroy(gameObject);
		}

		//! 方向が設定されているかどうか
		if( m_dir == Vector2.zero ){
			// A zero light direction calls SetGraphicsEnable(false); the check runs only here, so
			// a later SetDir does not change it.
			SetGraphicsEnable(false);
		}

		//! パラメータ更新
		UpdateParam();

		//! 初期化
		m_taskManager.Add((int)TASK_TYPE.INITIALIZE, Task_Initialize);
	}

	//! 更新
	protected override void Update(){

		base.Update();

		//! 初期化
		if( !m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE) ){
			// While an initialize task remains, nothing else runs, not even the pause check.
			m_taskManager.Execute((int)TASK_TYPE.INITIALIZE);
			return;
		}

		//! ポーズ確認
		if( IsPause() ){
			return;
		}

		//! タスク
		int nTaskNum = (int)TASK_TYPE.MAX_NUM;
		// Starts at 1 so INITIALIZE, handled above, is not run a second time.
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
			// RemoveAll also dropped the UPDATE_PARAM task; Task_Initialize adds it back only if
			// IsInitialized() reports false after the base reset.
			m_taskManager.Add((int)TASK_TYPE.INITIALIZE, Task_Initialize);
		}
	}

	//! 四角形描画のビューポート座標を設定
	public void SetQuadVieportRect(Rect rect){
		// Viewport coordinates run 0 to 1 on each axis; the new rect is applied on the next
		// Task_UpdateParam.
		m_quadViewportRect = rect;
	}

	//! 色を設定
	public void SetColor(Color color){
		// This and the other setters only store the value; the material gets it when UpdateParam
		// next runs.
		m_color = color;
	}

	//! エフェクトのサイズを設定
	public void SetSize(float size){
		m_size = size;
	}

	//! エフェクトのフレームサイズを設定
	public void SetFrameSize(float size){
		m_frameSize = size;
	}

	//! エフェクトの方向を設定
	public void SetDir(Vector2 dir){
		m_dir = dir;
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

		// A running color animation is neither restarted nor queued; the new request is dropped.
		if( !m_taskManager.IsEmpty((int)TASK_TYPE.COLOR_ANIM) ){
			return;
		}
		// The struct is boxed as object, and Task_ColorAnimation casts it back to ColorAnimParam.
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

	//! パラメータ更新
	private void UpdateParam(){

		m_effectMaterial.SetColor("_Tint", m_color);
		m_effectMaterial.SetFloat("_MaxAlpha", m_alphaMax);
		m_effectMaterial.SetFloat("_MinAlpha", m_alphaMin);
		m_effectMaterial.SetFloat("_Speed", m_speed);
		m_effectMaterial.SetFloat("_Size", m_size);
		m_effectMaterial.SetFloat("_FrameSize", m_frameSize);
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
			// keeps running only this slot.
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

		UpdateParam();

		// The viewport rect becomes a world rect, and the quad is centered on it at this unit's z
		// and scaled to it. A rect 4 wide and 2 high gives a local scale of (4, 2, 1).
		Rect rect = GetUtility.GetViewportToWorldRect(m_quadViewportRect);
		Vector2 vCenter = rect.center;
		m_effectObject.transform.position = new Vector3(vCenter.x, vCenter.y, transform.position.z);
		m_effectObject.transform.localScale = new Vector3(rect.width, rect.height, 1.0f);

		// Always false, so this task repeats every frame.
		return false;
	}
	//! 色演出
	private bool Task_ColorAnimation(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam){

		if( tParam == null ){
			return true;
		}

		ColorAnimParam animParam = (ColorAnimParam)tParam;
		// The start color is stored on the first execution, so later frames blend from a fixed
		// start, not from the already blended m_color.
		if( nExecNum == 1 ){
			m_taskManager.SetLocalData(tThis, m_color);
		}
		Color baseColor = (Color)m_taskManager.GetLocalData(tThis);
		
		// Example: time 2 and 1 second elapsed give valTime 0.5; from 2 seconds on, the target
		// color is set exactly and the task returns true.
		float valTime = fExecSec / animParam.time;
		if( 1.0f <= valTime ){
			SetColor(animParam.color);
			return true;
		}
		
		float val = Mathf.Sin(valTime * Math2D.R_PI_H);
		
		float r = baseColor.r + (animParam.color.r - baseColor.r) * val;
		// g holds the blue blend and b the green one. The constructor takes them as (r, b, g, a),
		// so each channel gets its own blend, and renaming one alone would swap green and blue.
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
			// This animation scales the unit's own transform, not the effect quad, starting from
			// the scale saved on the first execution.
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
			// Moves the unit's own world position from the one saved on the first execution.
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
