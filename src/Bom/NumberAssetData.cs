/*
 * Loads one set of digit sprites per number style from the UI asset bundle and caches each set by
 * style name. Per the tooltip, characters holds digits 0 to 9 at indices 0 to 9, then a comma at
 * 10 and a blank at 11.
 */
using UnityEngine;
using LORBERIA;
using static LORBERIA.ResourceManager;
using UnityEngine.UI;

namespace Bom
{
    /// <summary>
    /// 数字キャラクタに関するデータ
    /// </summary>
    public class NumberAssetData : ScriptableObjectProcessor<NumberAssetData>
    {
        /// <summary>
        /// ファイル名
        /// </summary>
        public static readonly string FILENAME_FORMAT = typeof(NumberAssetData).Name + ".{0}";

        /// <summary>
        /// キャッシュ
        /// </summary>
        private static AssetCache<string, NumberAssetData> cache = ResourceManager.CreateAssetCache<string, NumberAssetData>();

        /// <summary>
        /// 格納データ
        /// </summary>
        [Tooltip("0~9= 数字キャラクタ, 10=カンマ, 11=空白")]
        public Sprite[] characters;


        /// <summary>
        /// 数字名から　NumberAssetData を取得する
        /// </summary>
        /// <param name="numberName">数字名</param>
        /// <returns>NumberAssetData</returns>
        public static NumberAssetData GetAsset(string numberName)
        {
            // キャッシュがあればそちらを返して終了
            if (cache.ContainsKey(numberName))
            {
                return cache[numberName];
            }

            BomGameEngine gameEngine = BomGameEngine.GetInstance();
            ResourceManager resourceManager = gameEngine.GetResourceManager();

            // For example, style "Gold" loads "NumberAssetData.Gold" from the UI bundle.
            string fileName = string.Format(FILENAME_FORMAT, numberName);
            string filePath = BomType.ASSET_BUNDLES.UI.GetDataPath(fileName);

            // The loaded result is stored under the style name as it is, so later calls with that
            // name return it from the cache.
            NumberAssetData result = Load(filePath, resourceManager);

            // キャッシュの保存
            cache[numberName] = result;

            return result;
        }

    }

}
