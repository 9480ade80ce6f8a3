/*
 * Stores the player's local settings, tutorial progress, login credentials and per-location video
 * ad rates as one object that SaveDataBase serializes to XML and keeps in PlayerPrefs. SaveProfile
 * picks the PlayerPrefs key and plugs in an XOR-and-Base64 transform that is applied to the XML
 * before storing and after reading. Reset, ResetTransitSettings and the smaller reset helpers
 * change fields only in memory. ClearAuth, ClearAssetBundleVersion, PreGameStart and the base Save
 * and Clear are the calls that write to PlayerPrefs.
 */
namespace Bom
{
    using System;
    using System.Xml.Serialization;
    using UnityEngine;
    using UnityEngine.UI;
    using LORBERIA;

    [XmlTypeAttribute]
    [Serializable]
    public class SaveData :
        SaveDataBase<SaveData, SaveData.SaveProfile>
    {
        public class SaveProfile :
            SaveDataBase<SaveData, SaveData.SaveProfile>.SaveProfileBase
        {
            public SaveProfile()
            {
                // This constructor runs when SaveDataBase first builds its Profile, so these
                // choices hold for every later Load, Save and Clear.
                prefsKey = "BomSaveData";
                enc      = Encryption;
                dec      = Decryption;
            }

            private static string m_key = "SAVE_DATA_KEY_PLACEHOLDER";


            private static string Encryption (string text) {
                var data = System.Text.Encoding.Default.GetBytes (text);
                var encrypted = ExecuteXor (data, m_key);
                return Convert.ToBase64String (encrypted);
            }

            private static string Decryption (string text) {
                var data = Convert.FromBase64String (text);
                var decrypted = ExecuteXor (data, m_key);
                return System.Text.Encoding.Default.GetString (decrypted);
            }

            /// <summary>
            /// XOR is its own inverse, so this one routine serves both directions. The length
            /// factor matches on both sides because Base64 round-trips the byte count. The array is
            /// changed in place and returned.
            /// </summary>
            private static byte[] ExecuteXor (byte[] data, string key) {
                var keyBytes = System.Text.Encoding.Default.GetBytes (key);
                var dataLenBytes = BitConverter.GetBytes (data.Length);
                for (int keyIndex = 0, lengthIndex = 0, i = 0; i < data.Length; i++) {
                    keyIndex %= keyBytes.Length;
                    lengthIndex %= dataLenBytes.Length;
                    // The product is an int, and the byte cast keeps its low eight bits; for
                    // example, 200 times 3 is 600, which becomes 88.
                    data[i] = (byte)(data[i] ^ (keyBytes[keyIndex] * dataLenBytes[lengthIndex]));
                }
                return data;
            }
        }

		public SaveData()
        {
        }

        // デフォルトは false にしたいが
        public string resourceToken;
        /// <summary>
        /// ResetAuth nulls token, playerId and password; resourceToken is not touched by any reset
        /// here.
        /// </summary>
        public string token;
        public string playerId;
        public string password;

        // デフォルトは true(＝やった)にしたいが
        public bool garvetraLogo;
        public bool agreement;
        public bool handTutorial;
        public bool appTutorial;
        public bool homeTutorial;
        public bool singleTutorial;
        public bool friendTutorial;
        public bool onlineTutorial;
        public bool netGameNotice;
        public bool stage100Clear;
        public bool stage200Clear;
        public bool review;
        public bool pfLogined;
        public bool inputWarningMessage;
        public bool bQuestionnaire;
        public int  nrOnlineWins;
        public bool bTransitNotice;
        public bool videoadsTutorial;
        public bool nextBattleTutorial;
        public bool bomCharaGetTutorial;
        public bool ga;
        public bool gas;
        public int  aggver;
        public bool useOnlineName;


        public BomType.GAME_MOVE_INPUT_TYPE gameMoveInputType;

        public bool enableFireRadar;
        public bool enableBarrierSearch;
        public bool enableItemSearch;
        public bool enableSlotOn;
        public bool gotReward;
        public int  bonusStageRound = 0;
        public int  bomberNewVersion = 0;
        /// <summary>
        /// PreGameStart is the only method here that clears useSlot, useGlass and useSuit, and it
        /// does so only when the matching enable flag was set; Reset leaves them as they are.
        /// </summary>
        public bool useSlot;
        public bool useGlass;
        public bool useSuit;

        /**********/
        /* System */
        /**********/
        public int assetBundleVersion = -1;
        public int adAssetBundleVersion = -1;
        public int loadedSoundVersion = -1;

        public BomController.INPUT_TYPE controllerType = BomController.INPUT_TYPE.JOYSTICK;
        public bool isRecordBattle = true;
        public float bgmVolume = 0.8f;
        public float seVolume = 0.8f;
        public bool usePushNotification = true;
        public bool useVibration = true;
        public bool useBombGuide = true;

        public bool showFingerPad = true;

        public float inputSensitivity = 0.25f;

	    public int   face1      = 1;
	    public int   face2      = 2;
	    public int   face3      = 3;
	    public int   face4      = 4;

        // 動画広告用
        public int[] AdVideoRates = new int [(int)BomType.AD_LOCATION.VIDEO_ADS_10 - (int)BomType.AD_LOCATION.VIDEO_ADS_0 + 1];
        public int   practiceHighScore = 0;


	    /// <summary>
	    /// Resets the three cached versions to -1 and saves at once, unlike the protected
	    /// ResetAssetBundleVersion, which leaves saving to its caller.
	    /// </summary>
	    public void ClearAssetBundleVersion() {
	        ResetAssetBundleVersion();
	        Save();
	    }

	    public void ClearAuth() {
            ResetAuth();
            Save();
	    }

	    protected void ResetAssetBundleVersion() {
	        // メンテ明けてきに再ダウンロードさせる為
	        assetBundleVersion = -1;
	        adAssetBundleVersion = -1;
	        loadedSoundVersion = -1;
	    }

	    protected void ResetAuth() {
            token = null;
            playerId = null;
            password = null;
	    }

        /// <summary>
        /// A shallow reset puts tutorials, notices and gameplay options back to their defaults but
        /// keeps credentials and asset versions; isDeepReset clears those as well. Neither form
        /// saves. resourceToken, gas, useOnlineName, isRecordBattle, useSlot, useGlass and useSuit
        /// keep their current values.
        /// </summary>
        public void Reset(bool isDeepReset = false) {
            if (isDeepReset) {
	            ResetAssetBundleVersion();
                ResetAuth();
            }
            garvetraLogo      = false;
            agreement      = false;
            handTutorial    = false;
            appTutorial     = false;
            homeTutorial    = false;
            singleTutorial  = false;
            friendTutorial  = false;
            onlineTutorial  = false;
            netGameNotice   = false;
            stage100Clear   = false;
            stage200Clear   = false;
            review          = false;
            pfLogined       = false;
            inputWarningMessage = false;
            bQuestionnaire  = false;
            nrOnlineWins    = 0;
            bTransitNotice  = false;
            videoadsTutorial = false;
            nextBattleTutorial = false;
            bomCharaGetTutorial = false;

            controllerType = BomController.INPUT_TYPE.JOYSTICK;
            ga = false;
            aggver = 0;
            ResetSoundSettings();
            usePushNotification = true;
            useVibration = true;
            gameMoveInputType = BomType.GAME_MOVE_INPUT_TYPE.FOLLOW;
            useBombGuide = true;
            showFingerPad = true;
            inputSensitivity = 0.25f;

	        face1 = 1;
	        face2 = 2;
	        face3 = 3;
	        face4 = 4;

            enableFireRadar = false;
            enableBarrierSearch = false;
            enableItemSearch = false;
            enableSlotOn = false;
            gotReward = false;
            bonusStageRound = 0;

            bomberNewVersion = 0;

            // Every video ad rate returns to 100. Until a Reset runs, a newly constructed SaveData
            // holds 0 in each slot because the array starts zeroed.
            for( int i = AdVideoRates.Length - 1; 0 <= i; i-- ) {
                AdVideoRates[ i ] = 100;
            }
            practiceHighScore = 0;
        }

        protected override void OnClear() {
            // Clear always takes the deep path, so it also drops credentials and cached asset
            // versions before SaveDataBase writes the result back.
            Reset(true);
        }

        public void ResetSoundSettings() {
            bgmVolume       = 0.8f;
            seVolume        = 0.8f;
        }

        // タイトルから始める時の状態
        public void ResetTransitSettings() {
            // Marks the intro and tutorial steps as done while forcing notices, stage-clear flags,
            // review and login state back to false and the online win count to 0. Like Reset, it
            // does not save.
            garvetraLogo      = true;
            agreement      = true;
            handTutorial    = true;
            appTutorial     = true;
            homeTutorial    = true;
            singleTutorial  = true;
            friendTutorial  = true;
            onlineTutorial  = true;
            netGameNotice   = false;
            stage100Clear   = false;
            stage200Clear   = false;
            review          = false;
            pfLogined       = false;
            inputWarningMessage = true;
            bQuestionnaire  = true;
            nrOnlineWins    = 0;
            bTransitNotice  = true;
            videoadsTutorial = true;
            nextBattleTutorial = true;
            bomCharaGetTutorial = true;
        }

        public void SetVideoADRate( BomType.AD_LOCATION adLocation, int rate ) {
            // The index is the offset from VIDEO_ADS_0, so VIDEO_ADS_0 maps to slot 0 and
            // VIDEO_ADS_10 to the last slot of AdVideoRates. Locations outside that range are
            // ignored without error.
            if((int)BomType.AD_LOCATION.VIDEO_ADS_0 <= (int)adLocation && (int)BomType.AD_LOCATION.VIDEO_ADS_10 >= (int)adLocation) {
                AdVideoRates[ adLocation - BomType.AD_LOCATION.VIDEO_ADS_0 ] = rate;
            }
        }

        public int GetVideoADRate( BomType.AD_LOCATION adLocation ) {
            if((int)BomType.AD_LOCATION.VIDEO_ADS_0 <= (int)adLocation && (int)BomType.AD_LOCATION.VIDEO_ADS_10 >= (int)adLocation) {
                return AdVideoRates[ adLocation - BomType.AD_LOCATION.VIDEO_ADS_0 ];
            }
            // Locations outside the video ad range return -1 instead of throwing.
            return -1;
        }

        // オンゲームスタート直前
        public void PreGameStart() {
            // The fire radar is always switched off. Each of the other three features is switched
            // off, together with its paired use flag, only when it was enabled: item search with
            // useGlass, barrier search with useSuit, and slot with useSlot.
            enableFireRadar = false;
            if( enableItemSearch ) {
                useGlass = false;
                enableItemSearch = false;
            }
            if( enableBarrierSearch ) {
                useSuit = false;
                enableBarrierSearch = false;
            }
            if( enableSlotOn ) {
                useSlot = false;
                enableSlotOn = false;
            }
            gotReward = false;
            Save();
            BomGameEngine.GetInstance().GetAdManager().UpdateADShowInfo();
        }

    }
}
