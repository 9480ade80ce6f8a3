/*
 * Holds one ad-type entry from server data: a weight, a main type name and a sub type name. The
 * names stay as strings and become ADType values only on request, with NULL as the fallback.
 */
namespace Bom
{
	using System.Collections.Generic;
	using System;

	[System.Serializable]
	public class ADTypeData : ServerDataBase
	{
		public int typeRate;
		public string typeName = string.Empty;
		public string subTypeName = string.Empty;

		public enum ADActionType
		{
			Applilink_list,
			Applilink_reword ,
		}

		public enum ADType
		{
			NULL ,
			DELETE ,
			Common_banner ,

			Premium ,

			Applilink_Asset		 ,
			Applilink_Ichioshi   ,
			Applilink_icon4	,
			Applilink_banner	,
			Applilink_interstitial,
			Applilink_video		 ,

			AdMob_banner,
			AdMob_interstitial,
			AdMob_video,

			AdColony_video ,

            AppLovin_video ,
		}

		protected override void ExecuteImportDictionary ( Dictionary<string, object> dict )
		{
			TryImportString ( dict , "type_name" , ref typeName );
			TryImportInt ( dict, "type_rate", ref typeRate );
			TryImportString ( dict , "sub_type_name" , ref subTypeName );

			base.ExecuteImportDictionary ( dict );
		}

		protected override void ExecuteClear ()
		{
			typeName = string.Empty;
			typeRate = 0;
			subTypeName = string.Empty;

			base.ExecuteClear ();
		}

		/// <summary>
		/// Returns ADType.NULL whenever EnumCommon.TryParse rejects typeName; GetSubADType applies
		/// the same rule to subTypeName.
		/// </summary>
		public ADType GetADType()
		{
			ADType type;
			if (EnumCommon.TryParse<ADType>(typeName , out type))
			{
				return type;
			}

			return ADType.NULL;
		}

		public ADType GetSubADType()
		{
			ADType type;
			if (EnumCommon.TryParse<ADType>(subTypeName , out type))
			{
				return type;
			}

			return ADType.NULL;
		}

		/// <summary>
		/// Stores the member name that ToString gives, so renaming an ADType member changes the
		/// string kept here.
		/// </summary>
		public void SetADType( ADType type )
		{
			typeName = type.ToString();
		}
	}
}
