/*
 * Wraps Unity's Social API for sign-in, sign-out, achievements and sharing, and records each
 * sign-in result in save data. Showing achievements signs in first when needed. The share path
 * hides ads while the native share sheet is open.
 */
using UnityEngine;
using LORBERIA;


namespace Bom {
	/// <summary>
	/// Bomber独自ソーシャル部分.
	/// ・ゲーム情報ソーシャル
	///  GooglePlayゲーム・サービスでできる程度のものは、BSPの認証有無や、アイテム、チャット連携等を除き、
	///  Unity標準のUnityEngine.Social からの利用で予定しています.
	/// </summary>
	public static class BomSocial
	{
		/// <summary>
		/// BSP認証の有無
		/// </summary>
		public static bool Authenticated {
			get {
				// Android標準
				return UnityEngine.Social.Active.localUser.authenticated;
			}
		}

  		/// <summary>
  		/// 認証処理
  		/// </summary>
  		public static void Login( System.Action< bool > callback ) {
  			// 認証処理
			System.Action< bool > onLogined = delegate(bool success ) {
				if( callback != null ) {
					callback( success );
					// Clearing the captured parameter makes the caller's callback fire at most
					// once, even if Authenticate reports more than once.
					callback = null;
				}
				// セーブに保存しておく
				SaveData sd = BomGameEngine.GetCommonWork().SaveData;
				if( sd != null ) {
					sd.pfLogined = success;
					sd.Save();
				}
			};
			// Unity標準
			// GooglePlay表示
			UnityEngine.Social.localUser.Authenticate( onLogined );
  		}

 		/// <summary>
 		/// ログアウト（Android用）
 		/// </summary>
 		public static void Logout() {
			// The cast requires the active social platform to be a PlayGamesPlatform; any other
			// platform makes it throw InvalidCastException.
			GooglePlayGames.PlayGamesPlatform pgp = ( GooglePlayGames.PlayGamesPlatform ) UnityEngine.Social.Active;
			pgp.SignOut();
			// Save
			SaveData sd = BomGameEngine.GetCommonWork().SaveData;
			if( sd != null ) {
				sd.pfLogined = false;
				sd.Save();
			}
		}

		/// <summary>
		/// 実績画面表示
		/// </summary>
		public static void ShowAchievementsUI( System.Action< bool > callback = null ) {
			if( Authenticated ) {
				if( callback != null ) {
					// The callback runs before the achievements UI opens.
					callback( true );
				}
				UnityEngine.Social.ShowAchievementsUI();
			} else {
				// 先に認証する
				Login( delegate(bool obj) {
					if( callback != null ) {
						callback( obj );
					}
					// 認証成功したら単純に画面を切り替える
					if( obj ){
						UnityEngine.Social.ShowAchievementsUI();
					}
				});
			}
		}

		/// <summary>
		/// 実績解除処理
		/// </summary>
		public static void Unlocking( string achievementID ){
			Unlocking( achievementID, OnUnlockingEnd );
		}
		public static void Unlocking( string achievementID, System.Action<bool> callback ){

			// GooglePlay
			UnityEngine.Social.ReportProgress ( achievementID, 100.0 , callback );
		}

		/// <summary>
		/// 実績解除完了時
		/// </summary>
		private static void OnUnlockingEnd( bool isSuccess ){
		}

		public static void Reset( System.Action< bool > onFinish ) {
			//リセット処理は今の所やらない
			onFinish( true );
		}

		/// <summary>
		/// SNS共有（OSネイティブ）
		/// </summary>
		public static void SNSShare( string message ) {

			//  ADを消しておく
			AdManager.SetAllHidden();

			// シークエンスのADだけ消しておく
			BomSequenceBase seq = BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence() as BomSequenceBase;
			if( seq != null ) {
				seq.SetADSequenceVisivility( false );
			}

			// When sharing finishes, only the sequence's ad visibility is restored; ads hidden
			// through AdManager stay hidden.
			Jp.Garvetra.Unity.NativeUtils.Share( message, BomGameEngine.GetCommonWork().ServerData.serverSystemData.officialUrl, true, ( string val ) => {
				if( seq != null ) {
					seq.SetADSequenceVisivility( true );
				}
			});
		}


 		/// <summary>
 		/// URLスキーム取得（Android用）
 		/// </summary>
 		public static string PopURLScheme () {
			// Java関数呼び出し
			using (AndroidJavaClass c = new AndroidJavaClass ("jp.garvetra.vsbomber.lib.VsBomberActivity")) {
				// Calls the static Java method through JNI; the using block disposes the class
				// handle once the string is returned.
				return c.CallStatic<string> ("popURLScheme");
			}
		}
	}
}
