/*
 * Declares the kinds of unlocks that notifications can refer to.
 */
using LORBERIA;

namespace Bom
{
    /// <summary>
    /// アンロックのお知らせに関するデータ
    /// </summary>
    public class UnlockAssetData : ScriptableObjectProcessor<UnlockAssetData>
    {
        /// <summary>
        /// アンロックされるもの
        /// </summary>
        public enum Id
        {
            /// <summary>
            /// Values are implicit 0 to 5 in order, so inserting or reordering members changes
            /// stored numbers.
            /// </summary>
            OnlineBattle,
            OnlineTutorial,
            DummyOnlineBattle,
            FriendBattle,
            FriendTutorial,
            VideoADTutorial,
        }
    }

}
