/*
 * Holds values changed from the debug menu in one instance, created the first time Instance is
 * read. CharacterIndex and CharacterColor start at -1, and IsInvincible starts false.
 */
namespace Bom
{
    /// <summary>
    /// デバッグメニューで変える値
    /// </summary>
    public class DebugData
    {
        private static DebugData _instance;
        public static DebugData Instance
        {
            get
            {
                // The instance is created on first access, and every later read returns the same
                // one.
                if (_instance == null)
                {
                    _instance = new DebugData();
                }

                return _instance;
            }
        }

        /** キャラクター番号と色(-1 でデバッグしない) */
        public int CharacterIndex { get; set; }
        public int CharacterColor { get; set; }
        /** 無敵 */
        public bool IsInvincible { get; set; }

        public DebugData()
        {
            CharacterIndex = -1;
            CharacterColor = -1;
        }
    }
}
