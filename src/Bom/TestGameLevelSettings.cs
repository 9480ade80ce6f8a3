using UnityEngine;
using LORBERIA;

namespace Bom
{
	/// @file TestGameLevelSettings.cs
	/// @brief FreeShot モードのプレイテストを行うためのクラス.
	/// @note 通常ステージをシーンから実行するのではなくて、細かいパラメータを調整するのに使用する.
	public class TestGameLevelSettings : TestLevelSettings
	{
		/// @brief ステージヘッダ情報.
		[Tooltip("ステージの概要情報です。ステージの説明、敵の数、タイムリミットなどを設定します。この設定はステージの" +
			"概要情報としてパックされます。")]
		public StageHeaderAssetData.StageHeaderData stageHeaderData = new StageHeaderAssetData.StageHeaderData();

		/// @brief プレイテストに使用するパラメータ.
		[Tooltip("テストプレイに使用するパラメータを設定してください。現在のシーンで再生する場合にこのパラメータの値"+
			"が使用されます。この値はパックされません。")]
		public BattleParameter testPlayData = new BattleParameter();
	}
}
