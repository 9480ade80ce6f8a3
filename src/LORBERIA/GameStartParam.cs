using UnityEngine;
using System.Collections.Generic;

namespace LORBERIA
{
	//------------------------------------------------
	/// <summary>
	/// ゲーム開始処理用パラメーター
	/// 
	/// ゲーム開始時に利用する各種パラメーターです。
	/// システムに渡します。
	/// </summary>
	public class GameStartParam
	{
		//------------------------------------------------
		/// <summary>ゲームタイトルです</summary>
		[HideInInspector]
		public string	gameTitle;

		/// <summary>ゲーム状態の変化に渡すコールバック一覧</summary>
		[HideInInspector]
		public GameEngine.GameCallback gameCallback = new GameEngine.GameCallback();

		/// <summary>外部から渡されてきたパラメーターです</summary>
		[HideInInspector]
		public Dictionary<string, System.Object> externalParam = new Dictionary<string, System.Object>();
	}
}
