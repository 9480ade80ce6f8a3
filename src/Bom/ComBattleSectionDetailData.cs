/*
 * Holds one section row from the server: its section id and the fg and bg values, each read as an
 * int. Clear sets all three back to 0.
 */
using System.Collections.Generic;

namespace Bom
{
		/// <summary>
		/// Com section data.
		/// </summary>
		[System.Serializable]
		public class ComBattleSectionDetailData : ServerDataBase
		{
        
				//csv					//----------------------
				public int sectionId = 0;
				public int fg = 0;
				public int bg = 0; 

				protected override void ExecuteImportDictionary (Dictionary<string, System.Object> dict)
				{
						TryImportInt (dict, "section_id", ref sectionId);
						TryImportInt (dict, "fg", ref fg);
						TryImportInt (dict, "bg", ref bg);

						base.ExecuteImportDictionary (dict);
				}

				protected override void ExecuteClear ()
				{
						sectionId = 0;
						fg = 0;
						bg = 0;

						base.ExecuteClear ();
				}
		}
}
