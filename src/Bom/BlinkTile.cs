/*
 * Overlays a blinking quad on the unit's 2D graphics object and drives its shader from four
 * fields: tint, minimum and maximum alpha, and speed. Awake builds the quad and its material and
 * queues an initialize task. Until that category is empty, Update runs only that task.
 * Initialization adds a per-frame task that copies the fields into the material. The
 * Start*Animation methods add one-shot tasks that ease the color, this object's local scale or its
 * world position toward a target, and ResetGameUnit clears every task and queues initialization
 * again.
 */
using LORBERIA;
using UnityEngine;

namespace Bom
{
	/// <summary>
	/// 明滅画像
	/// </summary>
	public class BlinkTile : UnitEffect
	{
		/// <summary>
		/// タスク
		/// </summary>
		private enum TASK_TYPE
		{
			INITIALIZE = 0,	//!< 初期化
			COLOR_ANIM,		//!< カラー変化
			SCALE_ANIM,		//!< スケール変化
			POSITION_ANIM,	//!< 座標変化
			/// <summary>
			/// UPDATE_PARAM comes after the three animation categories, so a color they write in a
			/// frame reaches the material in that same frame.
			/// </summary>
			UPDATE_PARAM,	//!< 更新

			MAX_NUM
		}

		/// <summary>
		/// カラー変化
		/// </summary>
		private struct ColorAnimParam
		{
			public Color color;
			/// <summary>
			/// Duration in seconds, compared with the task's elapsed seconds; the animation ends
			/// once the elapsed time reaches it.
			/// </summary>
			public float time;

			public ColorAnimParam(Color c, float t)
			{
				color = c;
				time = t;
			}
		}
		
		/// <summary>
		/// スケール変化
		/// </summary>
		private struct ScaleAnimParam
		{
			public Vector3 scale;
			public float time;
			
			public ScaleAnimParam(Vector3 s, float t)
			{
				scale = s;
				time = t;
			}
		}
		
		/// <summary>
		/// 座標変化
		/// </summary>
		private struct PositionAnimParam
		{
			public Vector3 pos;
			public float time;
			
			public PositionAnimParam(Vector3 p, float t)
			{
				pos = p;
				time = t;
			}
		}

		/// <summary>
		/// レンダラー
		/// </summary>
		private Renderer m_renderer;

		/// <summary>
		/// マテリアル
		/// </summary>
		private Material m_effectMaterial;

		/// <summary>
		/// エフェクトオブジェクト
		/// </summary>
		private GameObject m_effectObject;

		/// <summary>
		/// カラー
		/// </summary>
		[SerializeField]
		private Color m_color = Color.white;

		/// <summary>
		/// アルファ値最低
		/// </summary>
		[SerializeField]
		private float m_alphaMin = 0.4f;
		
		/// <summary>
		/// アルファ値最大
		/// </summary>
		[SerializeField]
		private float m_alphaMax = 1.0f;

		/// <summary>
		/// 速度
		/// </summary>
		[SerializeField]
		private float m_speed = 3.5f;
		
		/// <summary>
		/// タスクマネージャ
		/// </summary>
		private LORBERIA.TaskManager m_taskManager = new LORBERIA.TaskManager(10, 50, 1000);

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public BlinkTile()
		{
		}

		/// <summary>
		/// 起動時の処理
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			
			// The quad is parented to the graphics object at local origin so it follows that
			// object; this needs GetUnitGraphics2DObject to return an object, since the transform
			// of its result is used directly.
			m_effectObject = GameObject.CreatePrimitive(PrimitiveType.Quad);
			GameObject unitObj = GetUnitGraphics2DObject();
			m_effectObject.transform.parent = unitObj.transform;
			m_effectObject.transform.localPosition = Vector3.zero;
			
			m_renderer = m_effectObject.GetComponent<Renderer>();
			if (m_renderer != null) {
				// A material is only created when the quad has a renderer and the Bom/Blink shader
				// is found; otherwise m_effectMaterial stays null.
				Shader shader = Shader.Find("Bom/Blink");
				if (shader != null) {
					m_effectMaterial = new Material(shader);
					m_renderer.material = m_effectMaterial;
					
					// These calls store the serialized values back into the same fields, so
					// inspector values are what Task_UpdateParam first writes to the material.
					SetColor(m_color);
					SetAlpha(m_alphaMin, m_alphaMax);
					SetSpeed(m_speed);
				}
			}
			
			// Without a material the parameter task would have nothing to write to, so the object
			// is destroyed; Task_Initialize also will not finish while the material is null.
			if (m_effectMaterial == null) {
				// マテリアルが取れなかった場合は自殺
				Destroy(gameObject);
			}
			
			// Queued last so that initialization runs from the first Update.
			m_taskManager.Add((int)TASK_TYPE.INITIALIZE, Task_Initialize);
		}
		
		/// <summary>
		/// 更新処理
		/// </summary>
		protected override void Update()
		{
			base.Update();
			
			// 初期化中
			if (!m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE)) {
				// While the initialize category still holds a task, only it runs and the rest of
				// Update is skipped, so no animation or parameter task runs before initialization.
				m_taskManager.Execute((int)TASK_TYPE.INITIALIZE);
				return;
			}
			
			// 一時停止チェック
			if (IsPause()) {
				// Pausing freezes every animation and parameter update, so the material keeps its
				// last values.
				return;
			}

			// Starts at 1 to skip INITIALIZE, which is handled above, and runs color, scale and
			// position before UPDATE_PARAM.
			for (int i=1, iMax=(int)TASK_TYPE.MAX_NUM; i<iMax; i++) {
				m_taskManager.Execute(i);
			}
		}

		/// <summary>
		/// リセット
		/// </summary>
		public override void ResetGameUnit()
		{
			base.ResetGameUnit();

			// Clearing every category also drops the parameter task, which Task_Initialize adds
			// again when initialization runs.
			m_taskManager.RemoveAll();

			if (m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE)) {
				m_taskManager.Add((int)TASK_TYPE.INITIALIZE, Task_Initialize);
			}
		}

		/// <summary>
		/// カラーを設定
		/// </summary>
		/// <param name="color">カラー</param>
		public void SetColor(Color color)
		{
			// Only stores the value; the material receives it on the next Task_UpdateParam run.
			m_color = color;
		}
		
		/// <summary>
		/// カラーを取得
		/// </summary>
		/// <returns>カラー</returns>
		public Color GetColor()
		{
			return m_color;
		}
		
		/// <summary>
		/// アルファ値を設定
		/// </summary>
		/// <param name="min">アルファ値最低</param>
		/// <param name="max">アルファ値最大</param>
		public void SetAlpha(float min, float max)
		{
			m_alphaMin = min;
			m_alphaMax = max;
		}

		/// <summary>
		/// 速度を設定
		/// </summary>
		/// <param name="speed">速度</param>
		public void SetSpeed(float speed)
		{
			m_speed = speed;
		}
		
		/// <summary>
		/// カラーアニメーション開始
		/// </summary>
		/// <param name="color">もう一つのカラー</param>
		/// <param name="time">再生時間</param>
		/// <remarks>アニメーション中は、からならず完了する</remarks>
		public void StartColorAnimation(Color color, float time)
		{
			// A request made while an animation of the same kind is running is dropped, not
			// queued, so the running one is left to finish.
			if (!m_taskManager.IsEmpty((int)TASK_TYPE.COLOR_ANIM)) {
				return;
			}
			
			m_taskManager.Add((int)TASK_TYPE.COLOR_ANIM, Task_ColorAnimation, new ColorAnimParam(color, time));
		}
		
		/// <summary>
		/// スケールアニメーション開始
		/// </summary>
		/// <param name="scale">スケール</param>
		/// <param name="time">再生時間</param>
		/// <remarks>アニメーション中は、からならず完了する</remarks>
		public void StartScaleAnimation(Vector3 scale, float time)
		{
			if (!m_taskManager.IsEmpty((int)TASK_TYPE.SCALE_ANIM)) {
				return;
			}
			
			m_taskManager.Add((int)TASK_TYPE.SCALE_ANIM, Task_ScaleAnimation, new ScaleAnimParam(scale, time));
		}
		
		/// <summary>
		/// 座標アニメーション開始
		/// </summary>
		/// <param name="pos">座標</param>
		/// <param name="time">再生時間</param>
		/// <remarks>アニメーション中は、からならず完了する</remarks>
		public void StartPositionAnimation(Vector3 pos, float time)
		{
			if (!m_taskManager.IsEmpty((int)TASK_TYPE.POSITION_ANIM)) {
				return;
			}
			
			m_taskManager.Add((int)TASK_TYPE.POSITION_ANIM, Task_PositionAnimation, new PositionAnimParam(pos, time));
		}

		/// <summary>
		/// アニメーション中？
		/// </summary>
		/// <returns>アニメーション中の場合true</returns>
		public bool IsAnimationed()
		{
			bool isAnimated = true;
			// True when any of the three animation categories still holds a task; comparing with
			// isAnimated, which is true, leaves that result unchanged.
			return (!m_taskManager.IsEmpty((int)TASK_TYPE.COLOR_ANIM) || !m_taskManager.IsEmpty((int)TASK_TYPE.SCALE_ANIM) || !m_taskManager.IsEmpty((int)TASK_TYPE.POSITION_ANIM)) == isAnimated;
		}
		
		/// <summary>
		/// 初期化処理
		/// </summary>
		private bool Task_Initialize(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			// When the unit is already initialized, true is returned without adding another
			// parameter task.
			if (IsInitialized()) {
				return true;
			}
			
			CommonWork work = BomGameEngine.GetCommonWork();
			// Returning false here does not finish initialization or add the parameter task.
			if (work == null || m_effectMaterial == null) {
				return false;
			}
			
			m_taskManager.Add((int)TASK_TYPE.UPDATE_PARAM, Task_UpdateParam);

			InitializeFinished();

			return true;
		}

		/// <summary>
		/// パラメータを更新
		/// </summary>
		private bool Task_UpdateParam(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			// Returns false on every call and pushes the current field values, including values
			// being animated, into the shader properties.
			m_effectMaterial.SetColor("_Tint", m_color);
			m_effectMaterial.SetFloat("_MaxAlpha", m_alphaMax);
			m_effectMaterial.SetFloat("_MinAlpha", m_alphaMin);
			m_effectMaterial.SetFloat("_Speed", m_speed);
			return false;
		}
		
		/// <summary>
		/// カラーアニメーション
		/// </summary>
		private bool Task_ColorAnimation(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			// With no parameter there is no target, so true is returned at once.
			if (tParam == null) {
				return true;
			}
			
			ColorAnimParam param = (ColorAnimParam)tParam;
			if (nExecNum == 1) {
				// The current color is saved as the task's local data on its first execution, so
				// every later frame interpolates from that fixed start and not from the
				// already-moved color.
				m_taskManager.SetLocalData(tThis, m_color);
			}

			Color start = (Color)m_taskManager.GetLocalData(tThis);
			// Example: a time of 2 and 1 elapsed second give a ratio of 0.5. At 2 seconds or more
			// the ratio reaches 1 and the exact target is applied, so the end value does not
			// depend on frame timing.
			float ratio = fExecSec / param.time;
			if (1.0f <= ratio) {
				SetColor(param.color);
				return true;
			}
			
			// Each channel moves from start toward the target by add, the sine of the ratio scaled
			// by Math2D.R_PI_H, so progress follows a sine curve rather than a straight line.
			float add = Mathf.Sin(ratio * Math2D.R_PI_H);
			float r = start.r + (param.color.r - start.r) * add;
			float b = start.b + (param.color.b - start.b) * add;
			float g = start.g + (param.color.g - start.g) * add;
			float a = start.a + (param.color.a - start.a) * add;
			
			SetColor(new Color(r, g, b, a));

			return false;
		}
		
		/// <summary>
		/// スケールアニメーション
		/// </summary>
		private bool Task_ScaleAnimation(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			if (tParam == null) {
				return true;
			}
			
			ScaleAnimParam param = (ScaleAnimParam)tParam;
			if (nExecNum == 1) {
				// Scale animates this component's own transform, not the blink quad created in
				// Awake.
				m_taskManager.SetLocalData(tThis, transform.localScale);
			}

			Vector3 start = (Vector3)m_taskManager.GetLocalData(tThis);
			float ratio = fExecSec / param.time;
			if (1.0f <= ratio) {
				transform.localScale = param.scale;
				return true;
			}
			
			float add = Mathf.Sin(ratio * Math2D.R_PI_H);
			transform.localScale = start + (param.scale - start) * add;

			return false;
		}
		
		/// <summary>
		/// 座標アニメーション
		/// </summary>
		private bool Task_PositionAnimation(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			if (tParam == null) {
				return true;
			}
			
			PositionAnimParam param = (PositionAnimParam)tParam;
			if (nExecNum == 1) {
				// Position works in world space, so both the start and the target are world
				// coordinates.
				m_taskManager.SetLocalData(tThis, transform.position);
			}

			Vector3 start = (Vector3)m_taskManager.GetLocalData(tThis);
			float ratio = fExecSec / param.time;
			if (1.0f <= ratio) {
				transform.position = param.pos;
				return true;
			}
			
			float add = Mathf.Sin(ratio * Math2D.R_PI_H);
			transform.position = start + (param.pos - start) * add;

			return false;
		}
	}
}
