namespace Garvetra.Bom.Net.Battle {
	/// <summary>
	/// プレイヤーの通信状態(1バイト)
	/// </summary>
	public enum NetworkState : byte {
		/// <summary>
		/// Zero value; inserting members before it renumbers the wire values.
		/// </summary>
		EMPTY,
	}
}
