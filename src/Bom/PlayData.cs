/*
 * Holds the state of the current battle and of a run of repeated battles in one lazily created
 * shared instance. The first group of fields is reset by every Clear call, while the second group
 * survives Clear(false) and is reset only by Clear() or Clear(true). Callers read and write the
 * public fields directly, so the object performs no checks of its own.
 */
using Garvetra.Bom.Net.Matching;

namespace Bom
{
    /// <summary>
    /// バトル１回分のプレイ情報と、続けて遊ぶ間だけ持っておく情報
    /// </summary>
    public class PlayData
    {
        /// <summary>
        /// Created on the first read of Instance and kept for the life of the process; nothing here
        /// sets it back to null.
        /// </summary>
        private static PlayData _instance;
        public static PlayData Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PlayData();
                }

                return _instance;
            }
        }

        /** バトル１回分(Clear で必ず消す) */
        public bool isGameStart;
        public bool isGameEnd;
        public bool isQuickRetry;
        public bool isContinue;
        public bool isRandomStage;
        public bool continueItem;
        public int deadEnemyCount;
        public int bonusCoin;
        public int boxRare;
        public BattleResultData battleResult = new BattleResultData();
        public SlotResultData slotResult = new SlotResultData();

        /** 続けて遊ぶ間(Clear(false) では残す) */
        public bool canUseGlass;
        public bool canUseInvincible;
        public bool canUseExplosionScope;
        public bool canUseSpSlot;
        public AvatarData avatarData;
        public MatchingGroup matchingGroup;
        public bool bEventOnlineBattleEnterd;
        public BetInfo betInfo;
        public RoomData friendRoomData;
        public bool isFriendRoomParent;
        public bool isFriendRandomStage;
        public int dummyBattleContinueCount;
        public int nrLoses;
        public int nrCurrentConsecutiveWins;
        public int nrCurrentConsecutiveLosses;
        public int nrConsecutiveWinsToGetFlag;
        public int nrConsecutiveLossesToLostFlag;
        public int promotionFlags;

        /// <summary>
        /// プレイ情報をクリアする
        /// </summary>
        /// <param name="all">false ならバトル１回分だけ消す(もう一度たたかう時)</param>
        public void Clear(bool all = true)
        {
            isGameStart = false;
            isGameEnd = false;
            isQuickRetry = false;
            isContinue = false;
            isRandomStage = false;
            continueItem = false;
            deadEnemyCount = 0;
            bonusCoin = 0;
            boxRare = 0;
            // Fresh objects are assigned instead of being cleared in place, so any code still
            // holding the previous result objects keeps the old data.
            battleResult = new BattleResultData();
            slotResult = new SlotResultData();
            // With all == false the method stops here, so the avatar, matching, room, bet and
            // win/loss streak fields keep their values into the next battle.
            if (!all)
            {
                return;
            }

            canUseGlass = false;
            canUseInvincible = false;
            canUseExplosionScope = false;
            canUseSpSlot = false;
            avatarData = null;
            matchingGroup = null;
            bEventOnlineBattleEnterd = false;
            betInfo = null;
            friendRoomData = null;
            isFriendRoomParent = false;
            isFriendRandomStage = false;
            dummyBattleContinueCount = 0;
            nrLoses = 0;
            nrCurrentConsecutiveWins = 0;
            nrCurrentConsecutiveLosses = 0;
            nrConsecutiveWinsToGetFlag = 0;
            nrConsecutiveLossesToLostFlag = 0;
            promotionFlags = 0;
        }
    }
}
