/*
 * Loads language data from the data bundle path into the language manager and falls back to
 * built-in data when the base file fails to load. It then merges in each listed append file that
 * loads.
 */
using UnityEngine;
using LORBERIA;

namespace Bom
{
    public class BomLanguageData
    {
		public BomLanguageData()
		{
		}

		public static void InitializeLanguageData( ResourceManager rm )
		{
			// 多言語対応必須ではないのでアセットバンドルからは外す
			BomGameEngine gameEngine = BomGameEngine.GetInstance();
			LanguageManager manager = gameEngine.GetLanguageManager();

			string path = BomType.ASSET_BUNDLES.DATA.GetPath();

			// 基本データ
			string langFilePath = path + "/LanguageData";
			LanguageData languageData = XmlObjectProcessor< LanguageData >.Load( langFilePath, rm );
			if( languageData != null ) {
				// 正常な取得が得られた
				manager.SetLanguageData( languageData );
			} else {
				manager.SetLanguageData( BomType.LANGUAGE.BUILTIN_DATA );
			}

			// アペンド
			foreach ( string filePath in BomType.LANGUAGE.APPEND_LANGUAGE_DATA ) {
				string appendPath = path + "/" + filePath;
				LanguageData addData = XmlObjectProcessor< LanguageData >.Load( appendPath, rm );
				if( addData != null ) {
					// Append files that fail to load are skipped, and the base data already set is
					// kept.
					manager.AddLanguageData( addData );
				}
			}
		}
	}
}
