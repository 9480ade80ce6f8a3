/*
 * Keeps screen state in a lazily created singleton whose plain fields live only in memory.
 */
namespace Bom
{
    /// <summary>
    /// アプリを終了するまで覚えておく画面の状態
    /// </summary>
    public class TempData
    {
        private static TempData _instance;
        /// <summary>
        /// Created on first access and kept until the process ends, when the values return to their
        /// defaults.
        /// </summary>
        public static TempData Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TempData();
                }

                return _instance;
            }
        }

        /** コイン上限のお知らせを出したか */
        public bool isCheckedMaxCoin;
        /** ステージ選択で最後に選んでいたステージとスクロール位置 */
        public int lastStageId;
        public float lastStagePosition;
        /** アイテムを落とすまでの待ちフレーム */
        public int lostWaitFrame;
    }
}
