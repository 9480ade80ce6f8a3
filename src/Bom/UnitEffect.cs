using LORBERIA;
using USnd;
using UnityEngine;

namespace Bom
{
	/// <summary>
	/// ユニットエフェクト
	/// </summary>
	public class UnitEffect : GameUnit
	{
		/// <summary>
		/// サウンドの再生設定
		/// </summary>
		[System.Serializable]
		public class Sound
		{
			/// <summary>
			/// メインサウンド 再生と同時にストップ
			/// </summary>
			[SoundSelector.Label]
			public string main = USndDefine.LabelString.NON;
		}

		/// <summary>
		/// サウンドデータ
		/// </summary>
		[SerializeField]
		private Sound m_soundData = new Sound();

		/// <summary>
		/// アニメーター
		/// </summary>
		protected Animator m_animator;

		/// <summary>
		/// 開始フラグ
		/// </summary>
		protected bool m_started;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public UnitEffect()
		{
		}
		
		/// <summary>
		/// 起動時の処理
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			
			GameObject unitObj = GetUnitGraphics2DObject();
			if (unitObj != null) {
				m_animator = unitObj.GetComponent<Animator>();
			}
		}
	
		/// <summary>
		/// 開始処理
		/// </summary>
		protected override void Start()
		{
			PlaySound();
			m_started = true;
		}

		/// <summary>
		/// 有効化
		/// </summary>
		protected virtual void OnEnable()
		{
			// 再開時に呼ばれたくない場合を想定
			if (!m_started)
				return;

			// Unity calls OnEnable before Start, so m_started keeps the first enable from playing
			// the sound a second time; later enables play it again.
			PlaySound();
		}

		/// <summary>
		/// 1Frame更新
		/// </summary>
		protected override void Update()
		{
			base.Update();
			
			if (m_animator == null) {
				return;
			}
			
			AnimatorStateInfo anime_info = m_animator.GetCurrentAnimatorStateInfo(0);//ベースアニメーレイヤー
			// Only a non-looping state on layer 0 that has reached its end destroys the unit.
			if (anime_info.loop || anime_info.normalizedTime < 1.0f) {
				return;
			}
			
			DestroyUnitGameObject();
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public override void InitGameUnit()
		{
			base.InitGameUnit();
		}

		/// <summary>
		/// リセット
		/// </summary>
		public override void ResetGameUnit()
		{
			// エフェクトを確実に終了させる
			// 常にオブジェクト毎にエフェクトが存在するとは限らないため
			SystemEffect.EndEffectAll(gameObject);

			SetGraphicsEnable(true);
			
			base.ResetGameUnit();
		}
		
		/// <summary>
		/// 状態を設定
		/// </summary>
		/// <param name="enable">有効/無効</param>
		public override void SetPause(bool enable)
		{
			base.SetPause(enable);

			if (m_animator != null) {
				// Speed 0 freezes the animation; unpausing always restores speed 1.
				m_animator.speed = enable ? 0.0f : 1.0f;
			}
		}
		
		/// <summary>
		/// 消滅
		/// </summary>
		public override void DestroyUnitGameObject()
		{
			// エフェクトを確実に終了させる
			// 常にオブジェクト毎にエフェクトが存在するとは限らないため
			SystemEffect.EndEffectAll(gameObject);

			// Returned to the prefab pool for reuse instead of being destroyed.
			PrefabPool.DestroyReuse(gameObject);
		}

		/// <summary>
		/// エフェクト終了
		/// </summary>
		public void EffectEnd()
		{
			if (m_animator != null) {
				m_animator.Play("End");
			}
		}
		
		/// <summary>
		/// アニメーションを設定
		/// </summary>
		/// <param name="name">アニメーション名</param>
		/// <remarks>@deprecated アニメーションを制御?</remarks>
		public void PlayAnimation(string name)
		{
			if (m_animator != null) {
				m_animator.Play(name);
			}
		}
		
		/// <summary>
		/// アニメーションを設定
		/// </summary>
		/// <param name="name">アニメーション名</param>
		/// <param name="normalizedTime">再生時間</param>
		/// <remarks>@deprecated アニメーションを制御?</remarks>
		public void PlayAnimation(string name, float normalizedTime)
		{
			if (m_animator != null) {
				m_animator.Play(name, 0, normalizedTime);
			}
		}

		/// <summary>
		/// アニメーターの正規化された時間を取得
		/// </summary>
		/// <returns>正規化された時間</returns>
		public float GetNormalizedTime()
		{
			return m_animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
		}
		
		/// <summary>
		/// エフェクトの再生時間を取得
		/// </summary>
		/// <returns>エフェクトの再生時間</returns>
		public float GetEffectTime()
		{
			return m_animator.GetCurrentAnimatorStateInfo(0).length;
		}

		/// <summary>
		/// 構築
		/// </summary>
		/// <param name="type">ユニットSubType</param>
		protected override void Construct(BomType.UNIT_TYPE type)
		{
			// Units set up with CORE are treated as EFFECT.
			if (type == BomType.UNIT_TYPE.CORE) {
				// 互換性　SubType自動変換　※ユニットのインスペクター設定別物を使っているのは防げないが新規作成から新しいものを使ってくれれば問題ない
				type = BomType.UNIT_TYPE.EFFECT;
			}
			
			base.Construct(type);
		}
		
		/// <summary>
		/// サウンド再生
		/// </summary>
		protected void PlaySound()
		{
			if (IsInitialized()) {
				return;
			}
			
			if (BomGameEngine.GetInstance() != null) {
				SoundEngine sound = BomGameEngine.GetInstance().GetSoundEngine();
				sound.Play(m_soundData.main, 0.0f, 0);
			}
		}
	}
}
