/*
 * Serializable bundle of everything needed to start one battle: its type, scene, random seed, rule
 * switches, and the stage, start, stage-header and slot data.
 */
using System;
using UnityEngine;
using LORBERIA;

namespace Bom
{
    [System.Serializable]
    public class BattleParameter
    {
        public enum BattleType
        {
            /// <summary>
            /// First member, so a BattleParameter whose battleType is never set reads as Unknown.
            /// </summary>
            Unknown,

            Com,
            Online,
            Friend,
            Bonus
        }

        public BattleType battleType;
        public string sceneName;
        public int sceneId;
        public int seed;
        public bool useGlass;
        public bool useSuit;
        public bool useSpecialSlot;
        public bool useExplosionScope;

        public ComBattleStageDetailData stageData;
        public ComBattleBeginData beginData;
        public StageHeaderAssetData.StageHeaderData stageHeaderData;
        public SlotResultData slotData;
    }
}
