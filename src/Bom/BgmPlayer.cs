/*
 * Plays the stage BGM and swaps tracks as the game timer runs down. On Start it replaces any
 * BgmPlayer already registered in the common work and prepends the main sound to the time-change
 * list. Each Update, it finds the list entry whose threshold the remaining time has passed and
 * plays that entry's label when the choice changes. The static m_isPlaying is shared by every
 * instance. PlaySound uses it to stop the running track first unless continuous playing is
 * allowed, and the stop and finish hooks clear it.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using USnd;

namespace Bom
{
	/*-----------------------------------------------*/
	/*        BGM再生クラス. 						   */
	/*-----------------------------------------------*/
	public class BgmPlayer : UnitSound
	{
		/*===============================================*/
		/*		 	　 型定義. 					   */
		/*===============================================*/

		/* 時間変化BGMデータ. */
		[Serializable]
		private class TimeChangeData
		{
			/// <summary>
			/// Used only for the main BGM entry; a time of -1 fails the 0 &lt; time test in Update,
			/// so this entry never ends the selection loop.
			/// </summary>
			public TimeChangeData( string defaultLabel )
			{
				label	= defaultLabel;
				time	= -1.0f;
			}

			[SoundSelector.Label]
			public string		label	= USndDefine.LabelString.NON;
			/// <summary>
			/// Default threshold for entries set up in the inspector: 14 times 3, that is 42
			/// seconds of remaining time.
			/// </summary>
			public float		time	= 14.0f * 3.0f;
		};

		/*===============================================*/
		/*		 	　 定数定義. 					   */
		/*===============================================*/
		public const int	BGM_PAUSE_FADE_TIME		= -1;

		/*===============================================*/
		/*              公開変数の宣言.                  */
		/*===============================================*/
		public static bool	m_isPlaying			= false;

		/*===============================================*/
		/*              非公開変数の宣言.                */
		/*===============================================*/
		/* 時間調整した音. */
		[SerializeField]
		private TimeChangeData[]	m_timeChangeSoundData	= null;

		/** 連続して曲を流すかどうか. */
		[SerializeField]
		private bool				m_isAcceptContinuePlaying	= false;

		/// <summary>
		/// Index of the list position last started; 0 means nothing chosen yet, and StartNowBGM
		/// sets -1 so that any computed index differs and forces a restart.
		/// </summary>
		private int					m_soundIndex	= 0;

		/* 再生開始したか. */
		private bool				m_started	= false;

		/*------------------------------------------------------------------------------------------
			@brief	初期化. 																	
			@param	なし.
			@retval	なし.
		------------------------------------------------------------------------------------------*/
		protected override void Start()
		{
			base.Start();

			//バトルコモンワークに登録.
			CommonWork	work	= BomGameEngine.GetCommonWork();
			if( work != null )
			{
				//すでにいるかもしれないので、削除.
				if( work.BgmPlayer != null && work.BgmPlayer != this )
				{
					// The previously registered player's game object is destroyed, so only the
					// newest player stays registered.
					work.BgmPlayer.DestroyUnitGameObject();
				}

				//バトルコモンワークに登録する.
				work.BgmPlayer	= this;
			}

			//メインBGMを先頭に追加.
			List<TimeChangeData>	list	= new List<TimeChangeData>();
			// Putting the main sound first shifts every inspector entry up by one, which Update
			// relies on when it plays label index-1.
			list.Add( new TimeChangeData( GetMainSound() ) );

			//残りを追加.
			foreach( TimeChangeData post in m_timeChangeSoundData )
			{
				list.Add( post );
			}
			//メインBGMを先頭とした配列にしたデータ.
			m_timeChangeSoundData	= list.ToArray();
		}

		/*------------------------------------------------------------------------------------------
			@brief	更新. 																		
			@param	なし.
			@retval	なし.
		------------------------------------------------------------------------------------------*/
		protected override void Update()
		{
			base.Update();

			//サウンドがなければ、更新しない.
			if( m_timeChangeSoundData == null || m_timeChangeSoundData.Length == 0 )
			{
				// With no entries there is nothing to choose from, so no BGM is started by Update.
				return;
			}

			/*-----------------------------------------*/
			//バトルコモンワークあったら.
			CommonWork	work = BomGameEngine.GetCommonWork();
			if( work == null )
			{
				return;
			}

			//タイマーがあるときだけ.
			GameTimer	timer	= work.GameTimer;
			if( timer == null )
			{
				return;
			}

			//自動再生じゃないときは処理しない.
			if( !IsAutoPlay() && !m_started &&  0 <= m_soundIndex )
			{
				// Update bails out only when auto play is off, no label has been started and the
				// index is not -1; StartNowBGM's -1 therefore lets the refresh through even
				// without auto play.
				return;
			}

			//再生する前にタイマー値により、BGMを変えるかどうか.
			int	index	= 0;
			// Counts entries until the first one with a positive time below the remaining time.
			// For example, with thresholds main -1, 60 and 30 and 45 seconds left: main counts
			// (1), 60 counts (2), and 30 < 45 stops the loop at index 2, so label index-1 (the
			// 60-second entry) plays. With 20 seconds left the loop runs off the end, giving 3 and
			// the 30-second entry.
			foreach( TimeChangeData	post in m_timeChangeSoundData )
			{
				if( 0.0f < post.time && post.time < timer.GetRemainingTime() )
				{
					break;
				}
				index++;
			}

			//BGM開始する.
			if( index <= m_timeChangeSoundData.Length && index != m_soundIndex )
			{
				//最初.
				if( index <= 0 )
				{
					//再生開始.
					StartBGM();
				}
				else
				{
					//BGMを変更.
					StartBGM( m_timeChangeSoundData[index-1].label );
				}
				// Recording the index makes later frames with the same choice do nothing.
				m_soundIndex	= index;
			}
		}

		/*------------------------------------------------------------------------------------------*/
		/*		破棄時の終了処理.																	*/
		/*------------------------------------------------------------------------------------------*/
		/** 終了. */
		protected override void OnDestroy()
		{
			// Unregistering only when it is still this instance leaves a newer player's
			// registration in place.
			base.OnDestroy();

			//バトルコモンワークあったら.
			CommonWork	work = BomGameEngine.GetCommonWork();
			if( work != null && work.BgmPlayer == this )
			{
				//バトルコモンワークを消す.
				work.BgmPlayer	= null;
			}
		}

		/** 再生. */
		protected override bool PlaySound( int fadeInTime )
		{
			//すでにBGMが再生されていたら.
			if( m_isPlaying && !m_isAcceptContinuePlaying )
			{
				//止める.
				StopSound();
				// Clearing the flag here lets the next check start the new sound.
				m_isPlaying	= false;
			}

			//再生する.
			if( !m_isPlaying && base.PlaySound( fadeInTime ) )
			{
				//再生したよ.
				m_isPlaying	= true;
				// With continuous playing allowed and a sound already flagged as playing, neither
				// branch runs and false is returned.
				return	true;
			}
			return	false;
		}

		/** サウンド停止. */
		protected override void StopSound( int fadeOutTime )
		{
			base.StopSound( fadeOutTime );
			// Keeps the shared static flag in step with every stop, including PauseBGM and
			// StopBGM.
			m_isPlaying	= false;
		}

		/** サウンド終了. */
		protected override void FinishSound()
		{
			// Only the shared flag is cleared, so the next PlaySound call can start a track.
			m_isPlaying	= false;
		}

		/*------------------------------------------------------------------------------------------
			@brief	現在のBGMに戻す.	
			@param	なし.
			@retval	なし.
		------------------------------------------------------------------------------------------*/
		public void StartNowBGM()
		{
			// The next Update with a timer present recomputes the index and replays the chosen
			// label, since no real index equals -1.
			m_soundIndex	= -1;
		}

		/*------------------------------------------------------------------------------------------
			@brief	BGMを開始する.	
			@param	fadeInTime		フェードイン時間.
							-1 値の場合は、定義データの設定.
			@retval	なし.
		------------------------------------------------------------------------------------------*/
		public void StartBGM()
		{
			StartBGM( -1 );
		}

		/** BGMを開始する. */
		public void StartBGM( int fadeInTime )
		{
			PlaySound( fadeInTime );
		}

		/** BGMラベルを変える. */
		public void StartBGM( string label )
		{
			StartBGM( label,  -1 );
		}

		/** BGMラベルを変える. */
		public void StartBGM( string label, int fadeInTime )
		{
			// Setting m_started lets Update keep choosing tracks later even when auto play is off.
			m_started	= true;
			SetMainSound( label );
			PlaySound( fadeInTime );
		}

		/*------------------------------------------------------------------------------------------
			@brief	BGMを止める.			
			@param	fadeOutTime		フェードアウト時間.
							-1 値の場合は、定義データの設定.
			@retval	なし.
		------------------------------------------------------------------------------------------*/
		public void StopBGM()
		{
			StopBGM( -1 );
		}

		/** BGMを止める. */
		public void StopBGM( int fadeOutTime )
		{
			StopSound( fadeOutTime );
		}

		/*------------------------------------------------------------------------------------------
			@brief	BGMをポーズする.			
			@param	なし.
			@retval	なし.
		------------------------------------------------------------------------------------------*/
		public void PauseBGM()
		{
			// Pausing is a plain stop with the default fade; ResumeBGM plays the current main
			// sound again through PlaySound.
			StopSound( -1 );
		}

		/** BGMをポーズを解除する. */
		public void ResumeBGM()
		{
			PlaySound( -1 );
		}
	};
};
