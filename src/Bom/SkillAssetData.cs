/*
 * Maps a skill id to its icon, display format and unit, read from a ScriptableObject table in the
 * UI asset bundle. GetAsset passes FindItem a per-type cache, a deferred source for skillList and
 * the id selector. GetCacheData loads the table once into a static field through LoadCache.
 */
using UnityEngine;
using LORBERIA;

namespace Bom
{
    /// <summary>
    /// アバタースキルの表示に関するデータ
    /// </summary>
    public class SkillAssetData : ScriptableObjectProcessor<SkillAssetData>
    {
        /// <summary>
        /// ファイル名
        /// </summary>
        public static readonly string FILENAME_FORMAT = typeof(SkillAssetData).Name;

        /// <summary>
        /// キャッシュ
        /// </summary>
        private static ResourceManager.AssetCache<int, SkillData> cache = ResourceManager.CreateAssetCache<int, SkillData>();

        private static SkillAssetData dataCache = null;

        /// <summary>
        /// 効果の値の単位
        /// </summary>
        public enum SkillUnit
        {
            None,
            Percentage,     // 100倍して表示する
        }

        /// <summary>
        /// 格納データの構造
        /// </summary>
        [System.Serializable]
        public class SkillData
        {
            public int skillId;
            public Sprite skillIcon;
            [Tooltip("効果の書式. {0} に効果の値が入ります。")]
            public string skillFormat = "{0}";
            public SkillUnit skillUnit;
        }

        /// <summary>
        /// 格納データ
        /// </summary>
        public SkillData[] skillList;

        /// <summary>
        /// IDから SkillData を取得する
        /// </summary>
        /// <param name="skillId">ID</param>
        /// <returns>SkillData</returns>
        public static SkillData GetAsset(int skillId)
        {
            return FindItem(cache, skillId, () => GetCacheData().skillList, item => item.skillId);
        }

        private static SkillAssetData GetCacheData()
        {
            // dataCache is passed by ref so LoadCache can store the loaded table for the next
            // lookup.
            return LoadCache(ref dataCache, BomType.ASSET_BUNDLES.UI.GetDataPath(FILENAME_FORMAT), BomGameEngine.GetInstance());
        }

    }

}
