/*
 * Keeps an ordered list of stage entries and a cursor into it, and drives a LevelPlayer to unload
 * the current stage and start an asynchronous load of the next one through the engine's resource
 * manager. The cursor m_index starts at -1, meaning no stage is current. Next moves the cursor
 * forward, and GetNowLevelInfo with offset 0 or 1 reads the current or the following entry, giving
 * null outside the list. The difficulty string set here is passed to every load. DebugSetup skips
 * the asset path: it builds one entry from a TestGameLevelSettings component in the open scene and
 * loads the level player from that scene.
 */
using System.Collections.Generic;
using UnityEngine;
using LORBERIA;

namespace Bom
{
	/// @file GameLevelFlow.cs
	/// @brief ゲームレベルのフロー管理クラス.

	/// <summary>
	/// ゲームレベルフロー.
	/// </summary>
    public class GameLevelFlow : SystemBase
    {
        /// <summary>
        /// One flow entry. Its index is the stageIndex given to AddStage, not its position in
        /// m_levelFlow. Its parameters are searched by type through the GetNow/NextLevelParameter
        /// methods, and its fileName is the path handed to LoadLevel.
        /// </summary>
        public class LevelInfo
        {
            public int index;
            public object[] parameters;
            public string fileName;
        }

        /// <summary>
        /// Entries in the order they were added; m_index counts positions in this list, not
        /// LevelInfo.index values.
        /// </summary>
        [SerializeField]
        List<LevelInfo> m_levelFlow = new List<LevelInfo>();
        /// <summary>
        /// A default player is created here and replaced only when the constructor receives a
        /// non-null one.
        /// </summary>
        private LevelPlayer m_levelPlayer = new LevelPlayer();

        /// <summary>
        /// -1 before the first Next, so the current-level getters return null or -1, and End and
        /// Reload return false.
        /// </summary>
        int m_index = -1;
        /// <summary>
        /// Empty means no difficulty code has been set; SetDifficulty turns null into empty as
        /// well.
        /// </summary>
        private string m_difficulty = string.Empty;

		/// @brief コンストラクタ.
		/// @param [in] levelPlayer
        public GameLevelFlow(LevelPlayer levelPlayer = null)
        {
            if (levelPlayer == null) return;
            m_levelPlayer = levelPlayer;
        }

		/// @brief フローに読み込みステージを追加する.
		/// @param [in] stageName     ステージ名. "Stage1_1"とか. 面倒なので="StageとAByyのxx"のパターンで書きます.
		///                           Stage -> ステージ名, A -> マップタイプ, yy -> 面数, xx -> フローの進行(シーンじゃないよ)
		/// @param [in] stageIndex    フローの何番目に格納するのか.
		/// @param [in] parameters    このフローで使用するパラメータ.
        public void AddStage(string stageName, int stageIndex, params object[] parameters)
        {
			// 決められたファイルパスから生成する
			string filePath   = "AssetBundle/Stage/Data";
			// The stage index is appended as digits, so AddStage("Stage1_", 3) stores the fileName
			// "AssetBundle/Stage/Data/Stage1_3".
			string stageFile  = stageName + stageIndex.ToString();
            
            // リストに登録する.
			m_levelFlow.Add( new LevelInfo() { 
				index = stageIndex, 
				parameters = parameters,
				fileName = filePath + "/" + stageFile
			} );
        }

		/// @brief ゲームレベルフローをリセットして、先頭から再起します.
        public void ResetFlow()
        {
            // ゲームレベルのロードを破棄する.
            End();

            // ロードデータの情報をクリアする.
            m_levelFlow.Clear();            
            // Back to -1 so that the next Next call loads entry 0.
            m_index = -1;
			m_difficulty = string.Empty;
        }

		/// @brief ステージフローの状態をクリアする.
        /// @note リセット系の実装は、コメントを参考にして下さい.
        public void ClearFlow()
        {
            // ResetFlow calls End first, so the current stage is unloaded before the list is
            // emptied.
            ResetFlow();

            // プレイ情報をクリアする.
            CommonWork comWork = BomGameEngine.GetCommonWork();
            if (comWork != null)
            {
                comWork.PlayData.Clear(true);
            }
        }

		/// @brief 次に読み込むステージがあるかどうか.
		/// @return Trueで次のステージがある（要求できる）.
        public bool HasNext()
        {
            // With 3 entries and m_index 1, 1 >= 2 is false, so this returns true; at m_index 2 it
            // returns false. With an empty list and m_index -1, -1 >= -1 holds, so it returns
            // false.
            if (m_index >= (m_levelFlow.Count - 1)) return false;
            return true;
        }

		/// @brief 次のステージを読み込む.
		/// @return Trueでステージロード成功. falseで失敗（or終了）.
        public bool Next()
        {
            // 以前のステージの情報を読み込む.
            string oldFileName = GetNowLevelFileName();

            // インデックスをずらす.
            ++m_index;
            // Read after the increment, so this is null once the cursor has moved past the last
            // entry.
            string nowFileName = GetNowLevelFileName();

            // プレイデータのシーンを削除.
            UnloadLevel(oldFileName);

            // Reaching the end still unloads the last stage and leaves the cursor past the list,
            // so every later current-level getter returns null.
            if (nowFileName == null) return false;

            // プレイデータのシーンをロード.
            bool isLoaded = LoadLevel(nowFileName);
            // True only means the asynchronous load was started; poll IsLoaded to see when it
            // finishes.
            return isLoaded;
        }

		/// @brief 同じステージを再度ロードする.
		/// @return Trueでステージロード成功. falseで失敗（or終了）.
        public bool Reload()
        {
            string fileName = GetNowLevelFileName();
            if (fileName == null) return false;

            // Uses the same path for both unload and load, so the stage restarts without moving
            // the cursor.
            UnloadLevel(fileName);
            bool ret = LoadLevel(fileName);
            return ret;
        }

		/// @brief ステージフローを終了する.
		/// @return Trueでステージのアンロード成功. false（ステージがない or 現在のステージがロードされてない場合がある）
        public bool End()
        {
            // Does not move the cursor, so Next after End continues from the following entry.
            string fileName = GetNowLevelFileName();
            if (fileName == null) return false;

            bool isUnloaded = UnloadLevel(fileName);
            return isUnloaded;
        }

		/// @brief 難易度を設定する.
		/// @param [in] difficultyCode  ロード時に使用する難易度コード. 
        public void SetDifficulty(string difficultyCode)
        {
			// Null and empty are both stored as empty.
			if( difficultyCode == null ||difficultyCode.Equals(string.Empty) )
			{
				m_difficulty = string.Empty;
				return;
			}

			m_difficulty = difficultyCode;
        }

		/// @brief 難易度を取得する.
		/// @return 難易度を取得する.
		public string GetDifficulty()
		{
			return m_difficulty;
		}

		/// @brief 現在のレベルのレベルインデックスを取得する.
        public int GetNowLevelIndex()
        {
            // Offset 0 reads the entry at the cursor; offset 1, used by the GetNext methods, reads
            // the one after it.
            LevelInfo info = GetNowLevelInfo(0);
            return (info == null) ? -1 : info.index;
        }

		/// @brief 次のレベルのレベルインデックスを取得する.
        public int GetNextLevelIndex()
        {
            LevelInfo info = GetNowLevelInfo(1);
            return (info == null) ? -1 : info.index;
        }

		/// @brief 現在のレベルのパラメータ配列を取得する.
        public object[] GetNowLevelParameters()
        {
            LevelInfo info = GetNowLevelInfo(0);
            return (info == null) ? null : info.parameters;
        }

		/// @brief 現在のステージパラメータから目的の型のものを探して返す.
		/// @return 目的の型が見つかればパラメータを返す.見つからなければ default(T).
        public T GetNowLevelParameter<T>()
        {
            // Returns the first parameter whose type is T or derives from T.
            return GetNowLevelInfoParameter<T>(0);
        }

		/// @brief 次のレベルのパラメータ配列を取得する.
        public object[] GetNextLevelParameters()
        {
            LevelInfo info = GetNowLevelInfo(1);
            return (info == null) ? null : info.parameters;
        }
		
		/// @brief 次のステージパラメータから目的の型のものを探して返す.
		/// @return 目的の型が見つかればパラメータを返す.見つからなければ default(T).
        public T GetNextLevelParameter<T>()
        {
            return GetNowLevelInfoParameter<T>(1);
        }

		/// @brief 現在のレベルファイル名を取得する.
        public string GetNowLevelFileName()
        {
            LevelInfo info = GetNowLevelInfo(0);
            return (info == null) ? null : info.fileName;
        }

		/// @brief 次のレベルファイル名を取得する.
        public string GetNextLevelFileName()
        {
            LevelInfo info = GetNowLevelInfo(1);
            return (info == null) ? null : info.fileName;
        }

		/// @brief システム更新処理.
        public void UpdateSystem()
        {
            m_levelPlayer.UpdateSystem();
        }

		/// @brief ステージのロード処理が終わったかどうか.
		/// @return ステージのロードが終わったか.
        public bool IsLoaded()
        {
            // Reflects the load started by LoadLevel, including loads started from Next and
            // Reload.
            return m_levelPlayer.IsLoaded;
        }

		/// @brief レベルプレイヤーの取得処理.
		/// @return レベルプレイヤーを返す.
        public LevelPlayer GetLevelPlayer()
        {
            return m_levelPlayer;
        }
        
		/// @brief 最後のシーンブロックに到達しているかどうか
		/// @return 最後のシーンブロックならばtrue
		/// @note 途中で取得を失敗しているならば、そのままtrueだと思う
        public bool IsLastSceneBlock()
        {
            // A null next block is treated as "last", so a failed lookup also reports true.
            SceneBlock block = m_levelPlayer.GetNextSceneBlock(false);

            return block == null;
        }


		/// @brief 現在プレイヤーがいるシーンブロックを取得する
		/// @return シーンブロック
		/// @sa LORBERIA.LevelPlayer.GetCurrentSceneBlock
        public SceneBlock GetCurrentSceneBlock()
        {
            return m_levelPlayer.GetCurrentSceneBlock();
        }
        
		/// @brief デバッグ用のセットアップを行う.
		/// @param [in] cam                 モニタに表示する主カメラ.
		/// @param [in] difficulty          難易度.
		/// @param [in] startPointObject    プレイから開始するステージ内の座標. 空だとレベルの原点. シーン内のSceneBlockを探し、その座標を含んでいるブロックからプレイヤーを登場させる。
        public void DebugSetup(Camera cam, string difficulty = "NORMAL", GameObject startPointObject = null)
        {
            // デバッグ設定のセットアップ
            TestGameLevelSettings testLevelSetting = Object.FindObjectOfType(typeof(TestGameLevelSettings)) as TestGameLevelSettings;
            // Without the component the flow is left unchanged and nothing is loaded.
            if (testLevelSetting == null)
            {
                string msg = "カレントシーンに 'TestGameLevelSettings' コンポーネントがありません。カレントシーンからのロードに失敗しました。";
                Debug.LogError(msg);
                return;
            }

            BattleParameter param = new BattleParameter();
            if (testLevelSetting != null)
            {
                // The component's play data is used, with its stageHeaderData copied into it.
                param = testLevelSetting.testPlayData;
                param.stageHeaderData = testLevelSetting.stageHeaderData;
            }

            // Index 0 matches the entry appended below only when the list was empty beforehand.
            m_index         = 0;
            m_difficulty    = difficulty;

            // The entry has no fileName, so afterwards Reload and End find a null path and return
            // false.
            m_levelFlow.Add(
                new LevelInfo() {
                    parameters = new object[] { param }
                }
            );

            // スタート位置の特定
            string startSceneBlockName = null;
            if (startPointObject != null)
            {
                SceneBlock[] blockList = Object.FindObjectsOfType(typeof(SceneBlock)) as SceneBlock[];

                foreach (SceneBlock block in blockList)
                {
                    Rect areaRect = block.GetRect();
                    // Only x and y of the position are tested. When several blocks contain the
                    // point, the last one in the loop wins, and null remains when none does.
                    if (areaRect.Contains(startPointObject.transform.position))
                    {
                        startSceneBlockName = block.name;
                    }
                }
            }

            // プレイデータのシーンをロード.
			bool isLoaded = m_levelPlayer.LoadFromCurrentScene(difficulty, startSceneBlockName);
			// On failure the camera is not registered and the language data is not initialized.
			if(!isLoaded) {
				string msg = "カレントシーンからのロードに失敗しました。";
                Debug.LogError(msg);
				return;
			}

            // カメラの登録
            m_levelPlayer.RegistCamera(cam, true);

            // 言語データを登録する(カレントシーンでテストプレイする場合は必要)
            BomGameEngine gameEngine = BomGameEngine.GetInstance();
            ResourceManager rm = gameEngine.GetResourceManager();
            BomLanguageData.InitializeLanguageData(rm);
        }

		/// @brief ステージの読み込みを開始する.
        bool LoadLevel(string fileName)
        {
            // A null or empty path returns false without touching the level player.
            if (fileName == null || fileName.Equals(""))
            {
                return false;
            }

            BomGameEngine gameEngine = BomGameEngine.GetInstance();
            ResourceManager rm = gameEngine.GetResourceManager();

			// The callback runs when loading ends and does not look at isError. It zeroes the
			// camera's x and y but keeps its z, then registers the camera with the player.
			m_levelPlayer.LoadFromResourceManagerAsync(fileName, m_difficulty, rm, gameEngine.GetTopGameObject(), (isError) => {
				// ロードが終わったら、カメラの位置を初期化する
				Camera cam = gameEngine.GetGameCamera();
				Vector3 pos = cam.transform.position;
				pos.x = 0.0f;
				pos.y = 0.0f;
				cam.transform.position = pos;

				// カメラをセットしてシーンブロックを管理する
				m_levelPlayer.RegistCamera(cam, true);
			});


            // Returned as soon as the request is made, whatever the later load result.
            return true;
        }

		/// @brief ステージのアンロードを開始する.
        bool UnloadLevel(string fileName)
        {
			// A null path, as on the first Next, skips the unload so the player is not touched.
			if (fileName == null || fileName.Equals(""))
            {
                return false;
            }
            
			// ゲームエンジンを取得する
			BomGameEngine gameEngine = BomGameEngine.GetInstance();

            // カメラの登録を無くしてからアンロードする.
			m_levelPlayer.UnregistCamera( gameEngine.GetGameCamera() );
            // The camera is unregistered first so the player no longer refers to it while
            // unloading.
            m_levelPlayer.Unload();

            return true;
        }
        
        LevelInfo GetNowLevelInfo(int offset)
        {
            int nowIndex = m_index + offset;
            // Out-of-range positions give null. With m_index -1 and offset 1 this reads entry 0,
            // so the GetNext methods work before the first Next.
            if (nowIndex < 0 || m_levelFlow.Count <= nowIndex) return null;
            return m_levelFlow[nowIndex];
        }

        T GetNowLevelInfoParameter<T>(int offset)
        {
            LevelInfo info = GetNowLevelInfo(offset);
            if (info != null)
            {
                foreach (object p in info.parameters)
                {
                    // IsSubclassOf is false for interfaces, so asking for an interface type T
                    // matches nothing unless T is the exact runtime type.
                    if (p.GetType() != typeof(T) && (p.GetType().IsSubclassOf(typeof(T)) == false))
                    {
                        continue;
                    }

                    return (T)p;
                }
            }

            // Returned both when there is no entry at the offset and when no parameter matches.
            return default(T);
        }
    }
}
