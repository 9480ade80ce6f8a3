/*
 * Provides the base class for component effects, plus static helpers that find, add, start, end,
 * pause and query them on a game object; a GameTime clock sits alongside. Awake disables every
 * effect, and from then on enabled means running. The helpers therefore reuse an existing but idle
 * component and act on effects by type. Camera shake calls are redirected to the game camera's
 * object. GameTime adds real elapsed time to the last server time it was given, or falls back to
 * the system UTC clock.
 */
using UnityEngine;

namespace Bom
{
	public class SystemEffect : LORBERIA.ObjectBase
	{
		//コンストラクタ
		public SystemEffect()
		{
		}

		//=============================
		//---------スクリプト------------
		//=============================
		//--------------
		//!	@brief	BlinkEffectを追加して開始.
		//--------------
		static public BlinkEffect StartBlinkEffect(GameObject mainObj, float time, float speed=0.08f)
		{
			if ( mainObj == null	) return null;
			lock ( mainObj )
			{
				BlinkEffect eff= null;
				// The ref overload hands back the component even when it is idle. A running blink
				// is ended first and then restarted on the same component.
				if( IsEffect<BlinkEffect>(ref eff, mainObj) )
				{
					EndEffect(mainObj, typeof(BlinkEffect));
				}
				if ( eff == null	)
				{
					eff= mainObj.AddComponent<BlinkEffect>();
				}
				eff.StartEffect(mainObj, time, speed);
				return eff;
			}
		}

		//--------------
		//!	@brief	FlashEffectを追加して開始.
		//--------------
		static public FlashEffect StartFlashEffect(GameObject mainObj, Color color, float brightness= 0.7f, int flashNum= 1, float effectTime= 0.05f)
		{
			if ( mainObj == null	) return null;
			lock ( mainObj )
			{
				FlashEffect eff= null;
				// A running flash is left alone and null is returned instead of restarting it; the
				// destruction and fade helpers do the same.
				if( IsEffect<FlashEffect>(ref eff, mainObj) )
				{
					return null;
				}
				//エフェクト追加してスタート
				if ( eff == null	)
				{
					// A component is added only when the object has none; an idle one is reused.
					eff= mainObj.AddComponent<FlashEffect>();
				}
				eff.StartEffect(mainObj, color, brightness, flashNum, effectTime);
				return eff;
			}
		}

		//--------------
		//!	@brief	DestructionEffectを追加して開始.
		//--------------
		static public DestructionEffect StartDestructionEffect(GameObject mainObj, Vector3 dir, float angleRange = 60.0f, float pow= 1.0f)
		{
			DestructionEffect eff= null;
			if( IsEffect<DestructionEffect>(ref eff, mainObj) )
			{
				return null;
			}
			//エフェクト追加してスタート
			if ( eff == null	)
			{
				eff= mainObj.AddComponent<DestructionEffect>();
			}
			eff.StartEffect(mainObj, dir, angleRange, pow);
			return eff;
		}

		//--------------
		//!	@brief	FadeEffectを追加して開始.
		//--------------
		static public FadeEffect StartFadeEffect(GameObject mainObj, FadeEffect.FADE_TYPE fadeType, float time)
		{
			if ( mainObj == null	) return null;
			lock ( mainObj )
			{
				FadeEffect eff= null;
				if ( IsEffect<FadeEffect>(ref eff, mainObj)	)
				{
					return null;
				}
				//エフェクト追加してスタート
				if ( eff == null	)
				{
					eff= mainObj.AddComponent<FadeEffect>();
				}
				eff.StartEffect(mainObj, fadeType, time);
				return eff;
			}
		}

		//--------------
		//!	@brief	CameraShakeEffectを追加して開始.
		//--------------
		static public CameraShakeEffect StartCameraShakeEffect(CameraShakeEffect.SHAKE_TYPE type, float time= 0.5f, float pow= 1.0f, int shakeNum=10)
		{
			Camera cam= BomGameEngine.GetInstance().GetGameCamera();
			if ( cam == null ) return null;
			lock ( cam.gameObject )
			{
				if ( cam == null ) return null;
				// Unlike the other helpers, this one passes a running shake to StartEffect, which
				// handles the overlap itself.
				CameraShakeEffect eff= cam.gameObject.GetComponent<CameraShakeEffect>();
				//エフェクトクラスが追加されていなければ追加.
				if ( eff == null	)
				{
					eff= cam.gameObject.AddComponent<CameraShakeEffect>();
				}
				eff.StartEffect(type, cam, time, pow, shakeNum);
				return eff;
			}
		}
		
		//--------------
		//!	@brief	終了.Pause()同様、管理しているEffectすべてを終了する.
		//--------------
		static public void EndEffect(GameObject mainObj, System.Type effectType= null)
		{
			// Camera shakes live on the game camera, so the given object is replaced for that
			// type.
			if ( effectType != null && effectType.Equals(typeof(CameraShakeEffect))	)
			{
				mainObj= BomGameEngine.GetInstance().GetGameCamera().gameObject;
			}
			if ( mainObj == null	) return;

			lock ( mainObj )
			{
				SystemEffect[] effs= mainObj.GetComponents<SystemEffect>();
				foreach ( var eff in effs )
				{
					// A null type ends every effect. Otherwise only components whose exact runtime
					// type matches are ended, so subclasses are not included.
					if ( (effectType == null) || (eff.GetType() == effectType) )
					{
						eff.EndEffect();
					}
				}
			}
		}
		
		//--------------
		//!	@brief	終了.EndEffectAll()同様、管理しているEffectのAwake時に追加したすべてを終了する.
		//--------------
		static public void EndEffectAll(GameObject mainObj)
		{
			if ( mainObj == null	) return;
			lock ( mainObj )
			{
				// Ends all effects on the given object, without the camera redirect.
				SystemEffect[] effs= mainObj.GetComponents<SystemEffect>();
				foreach ( var eff in effs )
				{
					eff.EndEffect();
				}
			}
		}
		
		//--------------
		//!	@brief	指定エフェクトのポーズ状態設定.
		//--------------
		static public void PauseEffect(bool pause, GameObject mainObj, System.Type effectType= null)
		{
			if ( effectType != null && effectType.Equals(typeof(CameraShakeEffect))	)
			{
				mainObj= BomGameEngine.GetInstance().GetGameCamera().gameObject;
			}
			if ( mainObj == null	) return;
			
			lock ( mainObj )
			{
				SystemEffect[] effs= mainObj.GetComponents<SystemEffect>();
				foreach ( var eff in effs )
				{
					if ( (effectType == null) || (eff.GetType() == effectType) )
					{
						eff.SetPause(pause);
					}
				}
			}
		}

		//--------------
		//!	@brief	指定しているエフェクトが存在しているか
		//--------------
		static public bool IsEffect<T>(GameObject mainObj) where T : SystemEffect
		{
			if ( typeof(T).Equals(typeof(CameraShakeEffect))	)
			{
				mainObj= BomGameEngine.GetInstance().GetGameCamera().gameObject;
			}
			if ( mainObj == null	) return false;
			lock ( mainObj )
			{
				var eff= mainObj.GetComponent<T>();
				// An attached but disabled effect counts as absent.
				if ( (eff == null) || (eff.enabled == false) )
				{
					return false;
				}
				return true;
			}
		}

		//--------------
		//!	@brief	指定しているエフェクトが存在しているか
		//--------------
		static public bool IsEffect<T>(ref T outEffect, GameObject mainObj) where T : SystemEffect
		{
			if ( typeof(T).Equals(typeof(CameraShakeEffect))	)
			{
				mainObj= BomGameEngine.GetInstance().GetGameCamera().gameObject;
			}
			if ( mainObj == null	) return false;
			lock ( mainObj )
			{
				// Assigned before the enabled check, so callers get an idle component to reuse
				// even when this returns false.
				outEffect= mainObj.GetComponent<T>();
				if ( (outEffect == null) || (outEffect.enabled == false) )
				{
					return false;
				}
				return true;
			}
		}


		//=============================
		//---------基本処理--------------
		//=============================
		virtual protected void Awake()
		{
			//enabledをfalseにすることで処理を停止させる
			enabled = false;
		}

		virtual
		public void EndEffect()
		{
			// The shown subclasses differ here: some call this, and others leave clearing the flag
			// to their finish task.
			enabled= false;
		}

		/// <summary>
		/// Does nothing by default; the effects that own a task manager override it to pause that
		/// manager.
		/// </summary>
		virtual
		public void SetPause(bool pause)
		{
		}
	}

	//--------------
	//!	@brief	標準ゲーム時間.サーバー時間が取得できた時はサーバー時間を返します.
	//--------------
	public class GameTime : LORBERIA.ObjectBase
	{
		public static bool		m_hasServerTime				= false;		// サーバー時間を受け取っているフラグ
		public static System.DateTime		m_serverTime				= System.DateTime.UtcNow;		// 前回取得したサーバー時間
		public static float		m_lastRealtimeSinceStartup	= 0.0f;		// 前回取得したサーバー時間の時点のRealTimeSinceStartup

		public static System.DateTime Now
		{
			get
			{
				// Example: if the server time was set when realtime was 100 s, then at realtime
				// 130 s Now is that server time plus 30 s. realtimeSinceStartup keeps counting
				// regardless of time scale.
				if( m_hasServerTime ) {
					// 前回取得したサーバー時間から、再起動してからどれだけ時間が経ったか
					var dt = Time.realtimeSinceStartup - m_lastRealtimeSinceStartup;
					return m_serverTime.AddSeconds( dt );
				}
				// サーバー時間が獲得できていないとき
				return System.DateTime.UtcNow;
			}
		}
		public static void SetServerTime( System.DateTime time )
		{
			// サーバー時間が獲得できていることを記憶しておく
			m_hasServerTime = true;
			// サーバー時間を記憶
			m_serverTime = time;
			// サーバー時間を取得した時のリアルタイムを記憶
			m_lastRealtimeSinceStartup = Time.realtimeSinceStartup;
		}
		public static void ClearServerTime()
		{
			m_hasServerTime				= false;
			// Resets the reference point to the present, so any later use starts from the current
			// clock.
			m_serverTime				= System.DateTime.UtcNow;
			m_lastRealtimeSinceStartup	= Time.realtimeSinceStartup;
		}
	}
}
