/*
 * Each frame until Finish runs, this walks the player and enemy units in the common work's unit
 * container and pauses every Character that is not already paused, recording each one. This
 * catches characters that appear partway through. Finish resumes only the recorded characters,
 * clears the record and removes the component. A frame with no common work does nothing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bom
{
	/// <summary>
	/// バトル開始演出の間、キャラクターを止めておくコンポーネント
	/// </summary>
	/// <remarks>
	/// バトル開始前にトップオブジェクトへ追加すると、演出中に出現したキャラクターも含めて止めておきます。
	/// Finish で止めたキャラクターを動かし、自身を破棄します。
	/// </remarks>
	public class CharacterPauseUpdater : MonoBehaviour
	{
		/// <summary>止めているキャラクターの種類</summary>
		private static readonly BomType.UNIT_TYPE[] PAUSE_UNIT_TYPES = { BomType.UNIT_TYPE.PLAYER, BomType.UNIT_TYPE.ENEMY };

		/// <summary>このコンポーネントが止めたキャラクター</summary>
		private List<Character> m_pauseCharacters = new List<Character>();

		/// <summary>終了したか</summary>
		private bool m_isFinished = false;

		private void Update()
		{
			if( m_isFinished ) {
				return;
			}
			CommonWork work = BomGameEngine.GetCommonWork();
			if( work == null ) {
				return;
			}

			// 出現したキャラクターを止める
			foreach( BomType.UNIT_TYPE type in PAUSE_UNIT_TYPES ) {
				foreach( GameUnit unit in work.UnitContainer.GetTypeList( type ) ) {
					Character character = unit as Character;
					// Skipping characters that are already paused means this component never
					// records, and so never resumes, a pause it did not set. The Contains check
					// keeps one character from being recorded twice.
					if( character == null || character.IsPause() || m_pauseCharacters.Contains( character ) ) {
						continue;
					}
					character.SetPause( true );
					m_pauseCharacters.Add( character );
				}
			}
		}

		/// <summary>
		/// 止めていたキャラクターを動かして終了します。
		/// </summary>
		public void Finish()
		{
			// A second call does nothing. Setting the flag first also stops Update from pausing
			// anything again during the frame the component is being destroyed.
			if( m_isFinished ) {
				return;
			}
			m_isFinished = true;

			foreach( Character character in m_pauseCharacters ) {
				// Null entries in the list are skipped rather than resumed.
				if( character != null ) {
					character.SetPause( false );
				}
			}
			m_pauseCharacters.Clear();

			// Destroys only this component, not the game object it is attached to.
			Destroy( this );
		}
	}
}
