/*
 * Loads a stage's header ScriptableObject from the stage asset bundle and caches it by full asset
 * path. GetAsset builds the path from the scene name and id and answers from the cache at once
 * when it can. Otherwise it starts LoadAsync, which caches a successful result and records an
 * error message on failure. The error text is static and shared, so CheckError reports the outcome
 * of the most recent completion, not of a particular call.
 */
using System;
using UnityEngine;
using LORBERIA;

namespace Bom
{
    /// <summary>
    /// ステージの概要情報(ステージデータと一緒にステージのアセットバンドルに入っている)
    /// </summary>
    public class StageHeaderAssetData : ScriptableObjectProcessor<StageHeaderAssetData>
    {
        /// <summary>
        /// ファイル名("Stage/header_1" など)
        /// </summary>
        public static readonly string FILENAME_FORMAT = "{0}/header_{1}";

        /// <summary>
        /// キャッシュ
        /// </summary>
        private static ResourceManager.AssetCache<string, StageHeaderAssetData> cache = ResourceManager.CreateAssetCache<string, StageHeaderAssetData>();

        /// <summary>
        /// 最後の読み込みのエラー
        /// </summary>
        private static string errorMessage = null;

        /// <summary>
        /// 格納データの構造
        /// </summary>
        [Serializable]
        public class StageHeaderData
        {
            [Tooltip("ステージの説明")]
            public string description;
            [Tooltip("敵の数")]
            public int numEnemy;
            [Tooltip("敵を倒した数で判定する")]
            public bool enemyKillMode;
            [Tooltip("チャットアイコンを固定する(-1 で固定しない)")]
            public int forceChatIcon = -1;
            public BomType.RADAR_COLOR raderColor;
            public bool disableFireRadar;
            public bool disableGlass;
            public bool disableSuit;
            public bool disableSlot;
        }

        /// <summary>
        /// 格納データ
        /// </summary>
        public StageHeaderData stageHeaderData = new StageHeaderData();

        public int maxPlayerNum;
        public int scriptMaxID;
        public int scriptBeginIndex;
        public string mapDataName;
        public string BGM;
        public string battleBGM;
        public int stageType;
        public int growthT;
        public int fieldMissions;
        public int bonusStop;
        public int bonusAppear;

        /// <summary>
        /// Not serialized, so the stored asset has no value here; GetAsset sets it when it loads
        /// the header.
        /// </summary>
        [NonSerialized]
        private string assetPathName;

        /// <summary>
        /// シーン名とシーンIDから StageHeaderAssetData を読み込む
        /// </summary>
        /// <param name="sceneName">"Stage", "OStage", "NStage" など</param>
        /// <param name="sceneId">シーンID</param>
        /// <param name="callback">(isError, 読み込んだデータ)</param>
        public static void GetAsset(string sceneName, int sceneId, Action<bool, StageHeaderAssetData> callback)
        {
            // For sceneName "Stage" and sceneId 1 this gives "Stage/header_1", which GetDataPath
            // turns into the cache key.
            string fileName = string.Format(FILENAME_FORMAT, sceneName, sceneId);
            string filePath = BomType.ASSET_BUNDLES.STAGE.GetDataPath(fileName);

            // キャッシュがあればそちらを返して終了
            if (cache.ContainsKey(filePath))
            {
                // On a hit the callback runs before GetAsset returns, and the error slot is
                // cleared so that CheckError matches this result.
                errorMessage = null;
                callback(false, cache[filePath]);
                return;
            }

            BomGameEngine gameEngine = BomGameEngine.GetInstance();
            ResourceManager resourceManager = gameEngine.GetResourceManager();

            LoadAsync(filePath, resourceManager, (bool isError, StageHeaderAssetData asset) =>
            {
                if (isError)
                {
                    errorMessage = "ERROR:failed to load \"" + fileName + "\".";
                }
                else
                {
                    errorMessage = null;
                    // The path is stored before caching, so every cached header can report where
                    // it came from.
                    asset.assetPathName = filePath;

                    // キャッシュの保存
                    cache[filePath] = asset;
                }
                // On error nothing is cached, so the next GetAsset for the same scene tries the
                // load again; the asset passed on is whatever LoadAsync reported.
                callback(isError, asset);
            });
        }

        /// <summary>
        /// 最後の読み込みのエラーメッセージ. エラーでなければ null
        /// </summary>
        public static string CheckError()
        {
            return errorMessage;
        }

        /// <summary>
        /// 読み込んだパス
        /// </summary>
        public string GetAssetPathName()
        {
            return assetPathName;
        }
    }

}
