/*
 * Holds one page of the computer-battle stage list: the stage rows, the section's tile data, the
 * unlocked count, the start index of the displayed group and the last unlocked stage id. After
 * import, OnImportDictionary builds a placeholder SectionData when the server sent none. The two
 * properties read from stageData and unlockedCount.
 */
using System.Collections.Generic;

namespace Bom
{
		/// <summary>
		/// Com battle stage list data.
		/// </summary>
		[System.Serializable]
		public class ComBattleStageData : ServerDataBase
		{
				/// <summary>
				/// ステージ内容.
				/// </summary>
				public List<ComBattleStageDetailData> stageData = new List<ComBattleStageDetailData> ();

				/// <summary>
				/// セクション情報.
				/// </summary>
				public SectionData sectionData = null;

				/// <summary>
				/// 解禁済みのステージ数
				/// </summary>
				public int unlockedCount = 0;

				/// <summary>
				/// 表示ステージ群の開始位置
				/// </summary>
				public int startIndex = 0;

				/// <summary>
				/// 最後にアクセスしたステージID.ステージ一覧画面でスクロールさせるのに使う.
				/// </summary>
				public int lastUnlocked = 0;

				/// <summary>
				/// 現在のステージID
				/// </summary>
				public int CurrentStageIndex {
					get {
							// Returns the first row's stageId, or 0 when the list is null or
							// empty. For example, a page starting at stage 21 returns 21.
							if (this.stageData != null && this.stageData.Count > 0) {
									return this.stageData [0].stageId;
							}
							return 0;
					}
				}

				/// <summary>
				/// 解禁済みのステージ数
				/// </summary>
				public int MaxStageIndex {
					get {
							// This is the same value as unlockedCount.
							return this.unlockedCount;
					}
				}

				protected override void ExecuteImportDictionary (Dictionary<string, System.Object> dict)
				{
						TryImportInt (dict, "unlocked_count", ref unlockedCount);
						TryImportObjectList (dict, "stage_data", ref stageData);
						TryImportInt (dict, "start_index", ref startIndex);
						TryImportInt (dict, "last_unlocked", ref lastUnlocked);
						TryImportObject<SectionData>(dict, "section_data", ref sectionData );

						base.ExecuteImportDictionary (dict);
				}
            
				protected override void ExecuteClear ()
				{
						unlockedCount = 0;
						// stageData is emptied in place, while sectionData is set to null;
						// OnImportDictionary replaces that null the next time it runs.
						stageData.Clear ();
						startIndex = 0;
						lastUnlocked = 0;
						sectionData = null;

						base.ExecuteClear ();
				}

				/// <summary>
				/// When sectionData is still null here, a placeholder is made so readers get an
				/// object instead of null.
				/// </summary>
				protected override void OnImportDictionary ()
				{
					//なかったら作る
					if (sectionData == null)
					{
						sectionData = new SectionData ();
						sectionData.assetId = 0;
						// The placeholder has assetId 0 and ten zeros in each of fgList and
						// bgList.
						for (int i = 0; i < 10; ++i)
						{
							sectionData.fgList.Add (0);
							sectionData.bgList.Add (0);
						}
					}
				}

				protected override void OnClear ()
				{

				}

				/// <summary>
				/// sectionテーブルのデータ
				/// </summary>
				[System.Serializable]
				public class SectionData : ServerDataBase
				{
						/// <summary> セクションに使うタイルセットアセット </summary>
						public int assetId = 0;
						/// <summary> fgcfg </summary>
						public List<int> fgList = new List<int> ();
						/// <summary> bgcfg </summary>
						public List<int> bgList = new List<int> ();

						protected override void ExecuteImportDictionary (Dictionary<string, System.Object> dict)
						{
								TryImportInt (dict, "asset_id", ref assetId);
								// fg_list and bg_list are read as int lists into the existing
								// lists; Clear empties them in place.
								TryImportIntList (dict, "fg_list", ref fgList);
								TryImportIntList (dict, "bg_list", ref bgList);

								base.ExecuteImportDictionary (dict);
						}

						protected override void ExecuteClear ()
						{
								assetId = 0;
								fgList.Clear ();
								bgList.Clear ();

								base.ExecuteClear ();
						}
				}
		}
}
