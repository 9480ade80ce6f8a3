/*
 * Describes how ads are shown at one point, with a rate, a count, flags, an item id and a list of
 * weighted ad types; GetDefault supplies a fallback.
 */
namespace Bom
{
	using System.Collections.Generic;
	using System;

	[System.Serializable]
	public class AdDisplayData : ServerDataBase
	{
		public int rate;
		public int cnt;
		public List<ADTypeData> adTypeDataList = new List<ADTypeData> ();
		public bool enable;
		public bool limitOver;
		public int itemId;

		protected override void ExecuteImportDictionary (Dictionary<string, object> dict)
		{
			TryImportInt(dict , "rate" , ref rate );
			TryImportInt(dict , "cnt"  , ref cnt );
			this.TryImportObjectList<ADTypeData>(dict, "type", ref adTypeDataList);
			TryImportBool (dict , "enable",  ref enable);
			TryImportBool (dict , "limit_over",  ref limitOver);
			TryImportInt (dict , "item_id" , ref itemId );

			base.ExecuteImportDictionary (dict);
		}

		protected override void ExecuteClear ()
		{
			rate = 0;
			cnt = 0;
			adTypeDataList.Clear ();
			enable = false;
			limitOver = false;
			itemId = 0;

			base.ExecuteClear ();
		}

		public static AdDisplayData GetDefault()
		{
			var adTypeData = new ADTypeData ();
			adTypeData.typeRate = 100;
			adTypeData.SetADType (ADTypeData.ADType.Applilink_Asset );
			// The collection initializer calls Add on the list created by the field initializer.
			// The default therefore holds exactly one Applilink_Asset entry at rate 100, while
			// enable and limitOver stay false and cnt and itemId stay 0.
			return new AdDisplayData() { rate = 100, adTypeDataList = { adTypeData },};
		}
	}
}
