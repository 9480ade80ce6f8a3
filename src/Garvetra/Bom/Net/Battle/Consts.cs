namespace Garvetra.Bom.Net.Battle
{
    /// <summary>
    /// 通信の定数
    /// </summary>
    public static class Consts
    {
        /// <summary>ヘッダのバイト数</summary>
        public const int SIZE_OF_HEADER = Garvetra.Absoc.SocketCommandHeader.HEADER_SIZE;
    }
}
