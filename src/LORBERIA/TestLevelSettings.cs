using UnityEngine;

namespace LORBERIA
{
	/// <summary>
	/// Update re-applies levelSettings every frame, so edits reach the game constants on the next
	/// frame. OnLevelPack does nothing unless overridden.
	/// </summary>
	public class TestLevelSettings : ObjectBase
	{

		[Tooltip("このシーンの基本レベル設定です。画面幅、アスペクト比、解像度などの座標系情報を設定します。この設定はパックされ、レベル実行時に適用されます。")]
		public LevelPlayer.LevelSettings levelSettings;

		[Tooltip("常にアクティブに設定するオブジェクトを設定してください。この設定は、背景オブジェクトの指定に使用します。ここに指定したシーンブロックのアクティブ制御の対象外となります。この設定はパックされ、レベル実行時に適用されます。")]
		public GameObject[] globalObjects;

		// Update is called once per frame
		void Update () {
			// ゲーム用定数に反映する
			levelSettings.Apply();
		}


		/// <summary>
		/// レベルのパッキング時に呼ばれます
		/// 
		/// 派生クラスでOnLevelPackを実装できます。
		/// </summary>
		/// <param name="sceneName">Scene name.</param>
		/// <param name="outputDir">Output dir.</param>
		/// <param name="levelPack">Level pack.</param>
		public virtual void OnLevelPack(string sceneName, string outputDir, LevelPack levelPack)
		{
			
		}

	}
}
