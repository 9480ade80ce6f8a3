/*
 * Blurs a UI Image by giving it a new material built from the "Bradeno/Blur" shader, then feeding
 * that material a pixel size and a blur strength each frame. Awake creates the material and queues
 * a one-off initialization task. Until that task's slot is empty, Update runs only that task.
 * After that, on frames that are not paused, Update refreshes the pixel size and runs the
 * strength-animation slot before the parameter slot. SetBlurStrength and the animation both write
 * m_strength, and only the parameter task copies it into the material.
 */
using UnityEngine;
using UnityEngine.UI;
using LORBERIA;

namespace Bom {
	public class BlurUI : UnitEffect {
		private enum TASK_TYPE {
			INITIALIZE,						// 初期データ取得
			STRENGTH_ANIM,					// ぼかしアニメ

			UPDATE_PARAM,					// パラメータ更新

			MAX_NUM
		}

		/// <summary>
		/// Only stored here. The material receives it through Task_UpdateParam, so a value set
		/// before initialization still reaches the shader on the first parameter update.
		/// </summary>
		[SerializeField] private float m_strength = 0.1f;			// ぼかし具合

		private Material m_effectMaterial = null;

		private TaskManager m_taskManager = new TaskManager( 10,50,1000);
		/// <summary>
		/// Reciprocal of the screen size, e.g. (1/1920, 1/1080) on a 1920x1080 screen. It is
		/// refreshed every unpaused frame.
		/// </summary>
		private Vector2 m_pixSize = Vector2.zero;

		private Image m_effectImage = null;

		/**
		 * アニメーション用のデータ
		 */
		private struct StrengthParam{
			public float strength;
			public float time;
			public StrengthParam(float pow, float t){
				strength = pow;
				time = t;
			}
		}

		protected override void Awake(){
			base.Awake ();

			m_effectImage = GetComponent< Image >();
			Shader shader = Shader.Find("Bradeno/Blur");
			if (shader != null) {
				m_effectMaterial = new Material (shader);
				m_effectImage.material = m_effectMaterial;
				// ぼやけ具合設定
				this.SetBlurStrength(m_strength);
			}
			// Without the shader there is no material, so the object is destroyed. Unity's Destroy
			// takes effect at frame end, so the initialization task below is still queued.
			if (m_effectMaterial == null) {
				Destroy (this.gameObject);
			}
			// 初期化
			m_taskManager.Add ((int)TASK_TYPE.INITIALIZE, Task_Initialize);	// 初期データ取得
		}
		/**
		 * 更新処理
		 */
		protected override void Update(){
			base.Update ();
			// 初期化
			if (!m_taskManager.IsEmpty ((int)TASK_TYPE.INITIALIZE)) {
				m_taskManager.Execute ((int)TASK_TYPE.INITIALIZE);
				return;
			}
			if (this.IsPause ()) {
				return;
			}

			// エフェクト用の板ポリのサイズを更新
			this.ResetRectTransform ();
			this.UpdatePixSize ();
			// Starting at 1 skips INITIALIZE. STRENGTH_ANIM runs before UPDATE_PARAM, so an
			// animated strength reaches the material in the same frame.
			for(int i=1, Max=(int)TASK_TYPE.MAX_NUM; i<Max; ++i){
				m_taskManager.Execute (i);
			}
		}
		/**
		 * ぼやけ具合の設定
		 */
		public void SetBlurStrength(float strength){
			m_strength = strength;
		}
		/**
		 * 指定したぼやけ具合になるアニメーション開始
		 */
		public void StartStrengthAnimation(float targetStrength, float time){
			// 既にアニメ中
			if (!m_taskManager.IsEmpty ((int)TASK_TYPE.STRENGTH_ANIM)) {
				// A second request while one is queued is dropped, not retargeted.
				return;
			}

			m_taskManager.Add ((int)TASK_TYPE.STRENGTH_ANIM, Task_StrengthAnimation, new StrengthParam(targetStrength,time));
		}
		/**
		 * アニメーションしているか
		 */
		public bool IsAnimationed(){
			const bool Empty = true;
			// Compares against true, so this is true while the STRENGTH_ANIM slot is not empty.
			return m_taskManager.IsEmpty ((int)TASK_TYPE.STRENGTH_ANIM) != Empty;
		}
		/**
		 * ピクセルのサイズの更新
		 */
		private void UpdatePixSize(){
			m_pixSize = new Vector2 (1.0f / Screen.width, 1.0f / Screen.height);
		}
		/**
		 * RectTransformの更新
		 */
		private void ResetRectTransform(){
		}

		/**
		 * 初期化（アニメーション初期値取得）
		 */
		private bool Task_Initialize(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam){
			if (this.IsInitialized ()) {
				return true;
			}
			CommonWork work = BomGameEngine.GetCommonWork ();
			if (work == null || m_effectMaterial == null) {
				// Returns false while either is missing, and UPDATE_PARAM is queued only after
				// both exist.
				return false;
			}
			
			// 更新
			m_taskManager.Add ((int)TASK_TYPE.UPDATE_PARAM, Task_UpdateParam);	// パラメータ更新

			// サイズの更新
			this.UpdatePixSize ();
			
			// 初期化
			InitializeFinished ();

			return true;
		}
		/**
		 * パラメータ更新
		 */
		private bool Task_UpdateParam(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam){
			m_effectMaterial.SetVector ("_PixSize", m_pixSize);
			m_effectMaterial.SetFloat ("_Strength", m_strength);
			return false;
		}
		/**
		 * ぼやけ具合アニメーション
		 */
		private bool Task_StrengthAnimation(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam){
			if (tParam == null) {
				return true;
			}
			StrengthParam Param = (StrengthParam)tParam;
			if (nExecNum == 1) {
				// The strength at the first run is saved, so the start point stays fixed while
				// m_strength moves.
				m_taskManager.SetLocalData (tThis, m_strength);
			}

			float startStrength = (float)m_taskManager.GetLocalData (tThis);	// 開始時の大きさ

			// Example: time 2 with 1 second elapsed gives rate 0.5. At 2 seconds the rate reaches
			// 1, the exact target is set and true is returned.
			float rate = fExecSec / Param.time;
			if (1 <= rate) {
				this.SetBlurStrength (Param.strength);

				return true;
			}
			float rateRad = Mathf.Sin(rate*Math2D.R_PI_H);
			this.SetBlurStrength (startStrength + (Param.strength - startStrength) * rateRad);
			
			return false;
		}
	}
}
