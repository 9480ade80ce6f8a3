/*
 * Runs the loading sequence as a chain of tasks in one SYSTEM queue. OnInitialize queues only
 * Task_InitializeResource, which builds a new ResourceManager and then queues the rest in order.
 * When a download URL is set, it queues a download start and a wait for it, then a sound load and
 * wait, and last the switch to TitleSequence. OnUpdate advances the queue each frame, and OnGUI
 * draws a debug label.
 */
#define SEQUENCE_UNIT //多重起動禁止機能の有効化

using LORBERIA;
using UnityEngine;

namespace Bom
{
	// ==============================================================================
	//!	ローディングシーケンス
	/*!
	 *
	 */
	// ==============================================================================
	public class LoadingSequence : BomSequenceBase
	{
		//! タスク識別定数
		enum TASK_TYPE
		{
			SYSTEM = 0,
			/// <summary>
			/// Bounds the loop in OnUpdate; only SYSTEM is used, so this is 1.
			/// </summary>
			MAX_NUM,	// 管理タスク数
		}

		// ---------------------------------------------------------- variable

		private ResourceManager			m_resourceManager;

		//! タスクマネージャ
		private TaskManager				m_taskManager = new TaskManager();



		// ---------------------------------------------------------- function

		//======================================================================
		// public

		// --------------------------------------------------
		//! コンストラクタ
		/*!
		 * デフォルトコンストラクタです。
		 *
		 * @param[in] なし
		 *
		 * @return なし
		 */
		// --------------------------------------------------
		public LoadingSequence() : base()
		{

		}

		public LoadingSequence(object tParam) : base(tParam)
		{

		}



		// --------------------------------------------------
		//! 初期化関数
		/*!
		 * シーケンスの初期化時、呼ばれます。
		 *
		 * @param[in] tPreSeq 前方のシーケンス
		 *
		 * @return なし
		 */
		// --------------------------------------------------
		public override void OnInitialize(Sequence tPreSeq)
		{
			// Task_InitializeResource replaces this reference with a new ResourceManager, so the
			// download tasks work on that new instance.
			m_resourceManager = BomGameEngine.GetInstance().GetResourceManager();

			// タスクを登録
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_InitializeResource));
		}



		// --------------------------------------------------
		//! 更新関数
		/*!
		 * オーバーライドして下さい。
		 *
		 * @param[in] なし
		 *
		 * @return なし
		 */
		// --------------------------------------------------
		public override void OnUpdate()
		{
			// タスクを実行
			for (int typeIndex = 0, maxType_ = (int)TASK_TYPE.MAX_NUM ; typeIndex < maxType_ ; ++typeIndex) {
				m_taskManager.Execute(typeIndex);
			}
		}

		// --------------------------------------------------
		//! デバッグ表示
		/*!
		 * オーバーライドして下さい。
		 *
		 * @param[in] なし
		 *
		 * @return なし
		 */
		// --------------------------------------------------
		public override void OnGUI()
		{
			// Its click result is ignored; it only shows the sequence name on screen.
			GUI.Button(new Rect(0, 0, 200, 100), "LoadingSequence");

			if (GUI.Button(new Rect(250, 0, 150, 50), "NowLoading...>>")) {
			}
		}



		//======================================================================
		// private

		//---------------------------------------------------------------------------
		/*!
			リソース初期化と読み込み開始
		*/
		//---------------------------------------------------------------------------
		private bool Task_InitializeResource(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			string assetBundlesBasePath = BomType.ASSET_BUNDLES.STREAMING_ASSETS_BASE_PATH;
			string downloadBaseUrl = BomType.ASSET_BUNDLES.DOWNLOAD_BASE_URL;
			int cachedVersion = 0;
			uint crc = 0;

			m_resourceManager = new ResourceManager(); 
			// The asset bundle base path and download base URL are registered on the new manager
			// before any download task runs.
			m_resourceManager.AddAssetBundleInfo(assetBundlesBasePath, downloadBaseUrl, cachedVersion, crc);

			// With a null URL both download tasks are skipped and the queue goes straight to the
			// sound step.
			if(downloadBaseUrl != null)
			{
				// The URL is the task parameter; Task_ReadyDownload checks that it is a string and
				// casts it back.
				m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_ReadyDownload), downloadBaseUrl);
				m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_DownloadWait));
			}
			// Queued after the download tasks, so sound loading begins only once the download wait
			// has ended, whether it succeeded or failed.
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_SoundInitWait));
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_NextSequence));


			return true;
		}

		//---------------------------------------------------------------------------
		/*!
			ダウンロード準備
		*/
		//---------------------------------------------------------------------------
		private bool Task_ReadyDownload(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			// A missing or non-string parameter gives up on the download: every queued task is
			// dropped and only the switch to TitleSequence is queued, so the sound step is skipped
			// as well.
			if(tParam == null || tParam is string == false)
			{
				m_taskManager.RemoveAll();
				m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_NextSequence));
				return true;
			}

			string strSpot = (string)tParam;

			// Preparation and the download call happen in the same step, which then ends at once;
			// Task_DownloadWait polls for the result.
			m_resourceManager.PrepareDownload();

			m_resourceManager.Download(strSpot);

			return true;
		}
		
		//---------------------------------------------------------------------------
		/*!
			ダウンロード完了待ち
		*/
		//---------------------------------------------------------------------------
		private bool Task_DownloadWait(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			// A download error still ends the wait with true, so loading moves on to the sound
			// step instead of stopping here.
			if (m_resourceManager.DownloadErrorCode != ResourceManager.ErrorCode.NoError) { //ダウンロードに失敗
				return true;
			}

			// No error yet and not done: returning false keeps this wait pending for the next
			// frame.
			if (m_resourceManager.IsDone == false) { //ダウンロードの用意とか色々終わっていない
				return false;
			}

			return true;
		}

		//---------------------------------------------------------------------------
		/*!
			サウンド初期化開始、完了待ち
		*/
		//---------------------------------------------------------------------------
		private bool Task_SoundInitWait(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			var soundEngine = BomGameEngine.GetInstance().GetSoundEngine();
			//サウンドの読み込み開始
			if (nExecNum == 1)
			{
				// Runs only when nExecNum is 1, so the load starts once and later calls of this
				// step only poll IsLoading.
				soundEngine.LoadSoundResource(BomType.ASSET_BUNDLES.SOUND, null, null, "LabelSettings_dl");
			}

			//読み込み完了待ち
			if (soundEngine.IsLoading() == true)
			{
				return false;
			}

			return true;
		}


		//---------------------------------------------------------------------------
		/*!
			リソースゲットの次のシーケンスに移行
		*/
		//---------------------------------------------------------------------------
		private bool Task_NextSequence(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			// Change is called once, and returning true ends the last task in the queue.
			BomGameEngine.GetInstance().GetSequenceManager().Change(new TitleSequence());

			return true;
		}
	}
}
