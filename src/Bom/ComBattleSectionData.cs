/*
 * Holds the list of computer-battle sections, built from the "section_list" entries as
 * ComBattleSectionDetailData objects. Clear empties that same list in place.
 */
using System.Collections.Generic;

namespace Bom
{
		/// <summary>
		/// Com battle section list data.
		/// </summary>
		[System.Serializable]
		public class ComBattleSectionData : ServerDataBase
		{
				//セクション情報
				public List<ComBattleSectionDetailData> sectionList = new List<ComBattleSectionDetailData> ();
        
				protected override void ExecuteImportDictionary (Dictionary<string, System.Object> dict)
				{
						TryImportObjectList (dict, "section_list", ref sectionList);
            
						base.ExecuteImportDictionary (dict);
				}
        
				protected override void ExecuteClear ()
				{
						sectionList.Clear ();
            
						base.ExecuteClear ();
				}
		}
}
