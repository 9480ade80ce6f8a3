using UnityEngine;

namespace BomType
{
	/// <summary>ゲームの基本パラメータ</summary>
	public static class GAME_BASE_PARAM
	{
		/// <summary>上下左右（DIR_TYPE の LEFT, RIGHT, UP, DOWN の順）</summary>
		public static readonly Vector3[] DIR_LIST = {
			Vector3.left, Vector3.right, Vector3.up, Vector3.down,
		};

		/// <summary>斜め４方向（単位ベクトル）</summary>
		public static readonly Vector3[] DIR_LIST_CROSS = {
			new Vector3( -1.0f,  1.0f, 0.0f ).normalized, new Vector3( 1.0f,  1.0f, 0.0f ).normalized,
			new Vector3( -1.0f, -1.0f, 0.0f ).normalized, new Vector3( 1.0f, -1.0f, 0.0f ).normalized,
		};
	}
}
