/*
 * Loads a level pack asynchronously through LevelPack.LoadAsync and, in its completion delegate,
 * copies the pack's level settings into the given player and optionally instantiates the root
 * prefab under a parent, then reports to the callback: true on failure, false on success.
 */
using UnityEngine;
using System;

namespace LORBERIA
{

	public partial class LevelPlayer
	{
        #region レベルパック読み込み処理
        /// <summary>
        /// レベルパックを非同期で読み込み、レベル設定とルートオブジェクトをプレイヤーに設定する
        /// </summary>
        /// <param name="player">読み込み先のプレイヤー</param>
        /// <param name="path">レベルパックのパス</param>
        /// <param name="parent">ルートオブジェクトの親（null ならシーン直下）</param>
        /// <param name="callback">完了時に呼ばれる（引数はエラーかどうか）</param>
        /// <param name="isInstantiate">ルートのプレハブを生成するかどうか</param>
        /// <param name="isMoveToSceneBlock">生成したオブジェクトを SceneBlock の子に移すかどうか（パック前のデータ用）</param>
        public static void LoadLevelPackAsync(LevelPlayer player, string path, ResourceManager resourceManager, GameObject parent, Action<bool> callback, bool isInstantiate, bool isMoveToSceneBlock)
        {
            LevelPack.LoadAsync(path, resourceManager, delegate(bool isError, LevelPack levelPack) {
                // A missing root prefab counts as an error only when instantiation was asked for;
                // on any error the player is left unchanged.
                if (isError || (isInstantiate && levelPack.rootPrefab == null)) {
                    if (callback != null) { callback(true); }
                    return;
                }

                player.levelSettings = levelPack.levelSettings;

                if (isInstantiate) {
                    player.rootObject = LoadGameObjectFromPrefab(levelPack.rootPrefab);
                    if (parent != null) {
                        // Assigning transform.parent keeps the object's world position; without a
                        // parent the instance stays at the scene root.
                        player.rootObject.transform.parent = parent.transform;
                    }
                    if (isMoveToSceneBlock) {
                        MoveChildrenToSceneBlock(player.rootObject);
                    }
                }

                // The callback is optional, so a null one is skipped on both the error and success
                // paths.
                if (callback != null) { callback(false); }
            });
        }
        #endregion
	}
}
