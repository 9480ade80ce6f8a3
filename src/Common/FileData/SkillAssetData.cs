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
            // キャッシュがあればそちらを返して終了
            if (cache.ContainsKey(skillId))
            {
                return cache[skillId];
            }

            SkillData result = null;
            foreach (var item in GetCacheData().skillList)
            {
                if (item.skillId == skillId)
                {
                    result = item;
                }
            }

            // キャッシュの保存
            cache[skillId] = result;

            return result;
        }

        private static SkillAssetData GetCacheData()
        {
            if (dataCache == null)
            {
                BomGameEngine gameEngine = BomGameEngine.GetInstance();
                ResourceManager resourceManager = gameEngine.GetResourceManager();

                string filePath = BomType.ASSET_BUNDLES.UI.GetDataPath(FILENAME_FORMAT);

                dataCache = Load(filePath, resourceManager);
            }

            return dataCache;
        }

    }

}
