/*
 * Declares the stage-type and time-based growth enums and a plain field container for battle start
 * parameters taken from a stage header; there is no behaviour, only data.
 */
namespace Bom
{
    /// <summary>
    /// ステージ開始に使う情報
    /// </summary>
    public static class BomberUtil
    {
        /// <summary>ステージの種類（値はステージヘッダーの stageType）</summary>
        public enum STAGE_TYPE
        {
        }

        /// <summary>時間経過による成長の種類（値はステージヘッダーの growthT）</summary>
        public enum TimeBasedChangeGrowth
        {
        }

        /// <summary>
        /// ステージヘッダーから作るバトル開始パラメータ
        /// </summary>
        public class HeaderParam
        {
            public int sceneId;
            public int subStgID;
            public int inGameWorldId;
            public int maxPlayerNum;
            public int scriptMaxID;
            public int scriptBeginIndex;
            public string mapDataName;
            public string bgmLabel;         // ステージの BGM ラベル
            public string shareBgmLabel;    // バトルの BGM ラベル
            /// <summary>
            /// Both enums declare no named members, so any value stored here is an integer cast
            /// from the header field.
            /// </summary>
            public STAGE_TYPE stageType;
            public TimeBasedChangeGrowth timeBasedChangeGrowth;
            public bool isFieldMissions;
            public bool isBonusStop;
            public bool isBonusAppear;
        }
    }
}
