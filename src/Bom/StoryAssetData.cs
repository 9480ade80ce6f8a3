/*
 * Holds a story's pages as an array of prefab references in a ScriptableObject, with no lookup or
 * loading code of its own.
 */
using UnityEngine;
using LORBERIA;

namespace Bom
{
    /// <summary>
    /// ストーリーのページに関するデータ
    /// </summary>
    public class StoryAssetData : ScriptableObjectProcessor<StoryAssetData>
    {
        /// <summary>
        /// 格納データの構造
        /// </summary>
        [System.Serializable]
        public class PageItem
        {
            public GameObject pagePrefab;
        }

        /// <summary>
        /// 格納データ(ページ順)
        /// </summary>
        public PageItem[] storyPageList;
    }

}
