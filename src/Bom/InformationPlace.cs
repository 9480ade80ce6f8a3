namespace Bom
{
	// インフォメーションを出す場所(Task_Information に渡すビット)
	// 呼び出し元が数字で渡している場所: 1 ホーム, 8 フレンド対戦結果, 32 動画広告の後, 65536 オンライン対戦, 131072 フレンド対戦準備
	[System.Flags]
	public enum InformationPlace
	{
		/// <summary>
		/// This is a Flags enum, so each member must stay a distinct single bit.
		/// </summary>
		COM_RESULT		= 2,	// コンバトバトル結果
		STAGE_SELECT	= 16,	// ステージ選択
	}
}
