/*
 * Drives sound playback by queuing work in a TaskManager and running it each frame from
 * UpdateSystem. Initialize and LoadSoundResource queue series-0 steps in order: create the
 * AudioManager, load the master, category and label XML, attach clips, mark the system active and
 * apply the saved volumes. While series 0 still holds tasks, UpdateSystem runs only that series.
 * Once it is empty, UpdateSystem runs series 1 and above, where delayed Play requests wait. Pause,
 * stop and volume calls go straight to the AudioManager.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using LORBERIA;
using UnityEngine;
using USnd;

using System.IO;

namespace Bom
{
	/// <summary>
	/// 音再生のエンジン
	/// </summary>
	public class SoundEngine : SystemBase
	{
		/// <summary>
		/// サウンドタスク(独立して動作)
		/// </summary>
		private enum TASK_TYPE
		{
			// タスク系列 0.
			INITIALIZE = 0,

			// タスク系列 1.
			UPDATE_PLAY_LABEL_LIST,

			// タスク系列 2.
			PLAY,


			/// <summary>
			/// Bound for the loop in UpdateSystem, which executes every series from 1 up to, but
			/// not including, this value.
			/// </summary>
			MAX_NUM,
		};

		/// <summary>
		/// Holds a delayed Play request as the parameter of a PLAY-series task until its delay has
		/// elapsed.
		/// </summary>
		private class SoundPlayData
		{
			public string label = string.Empty;
			public float delayTime;
			public int fadeInTime;

			public SoundPlayData(string labelName, float delay, int fade) {
				label = labelName;
				delayTime = delay;
				fadeInTime = fade;
			}
		}

		// システム
		private bool m_systemActive;
		/// <summary>
		/// Set only when adding the AudioManager component yields null; nothing in this class
		/// clears it.
		/// </summary>
		private bool m_systemError;

		// サウンド
		private AudioManager	m_audioManager;
		
		// タスク.
		private TaskManager m_taskManager = new TaskManager(10, 50, 1000);




		public SoundEngine() : base()
		{
		}

		/// <summary>
		/// Returns false without queuing anything if the system is already active. Otherwise it
		/// queues the startup steps and returns true before any of them run, so callers poll
		/// IsLoading or IsSystemActive.
		/// </summary>
		public bool Initialize(string masterSettingName = null, string categorySettingName = null, string labelSettingName = null)
		{
			// すでに実行中.
			if (m_systemActive)
			{
				return false;
			}

			// The AudioManager must exist before the XML and clip tasks queued next use it.
			m_taskManager.Add((int)TASK_TYPE.INITIALIZE, Task_AudioInit);
			LoadSoundResource(BomType.ASSET_BUNDLES.BOOT, masterSettingName, categorySettingName, labelSettingName);
			// Queued after the load tasks, so PlaySound keeps rejecting labels until the settings
			// and clips are in place.
			m_taskManager.Add((int)TASK_TYPE.INITIALIZE, Task_SystemActive);
			m_taskManager.Add((int)TASK_TYPE.INITIALIZE, Task_SetValume);

			return true;
		}

		public bool Terminate()
		{
			// 停止中.
			if (!m_systemActive)
			{
				return false;
			}
			// Cleared first, so PlaySound refuses work while tasks and audio objects are torn
			// down.
			m_systemActive = false;

			// すべてのタスクを破棄.
			m_taskManager.RemoveAll();

			if (m_audioManager != null) {
				m_audioManager.RemoveAll();
				GameObject.Destroy(m_audioManager.gameObject);
			}

			return true;
		}

		/// <summary>
		/// サウンドレソースを読み込む
		/// アセットバンドルからのダウンロードを終わらせてから呼ぶこと
		/// </summary>
		public void LoadSoundResource(AssetPath assetPath, string masterSettingName = null, string categorySettingName = null, string labelSettingName = null) {
			// Default asset names. A null or empty argument keeps the default, so
			// LoadSoundResource(path) loads MasterSettings, CategorySettings and LabelSettings.
			string masterName = "MasterSettings";
			string categoryName = "CategorySettings";
			string labelName = "LabelSettings";
			if (!string.IsNullOrEmpty(masterSettingName)) {
				masterName = masterSettingName;
			}
			if (!string.IsNullOrEmpty(categorySettingName)) {
				categoryName = categorySettingName;
			}
			if (!string.IsNullOrEmpty(labelSettingName)) {
				labelName = labelSettingName;
			}

			// Master, category and label XML are queued in that order. The clip load comes last
			// because it reads clip names from the label data loaded under the INIT id.
			m_taskManager.Add((int)TASK_TYPE.INITIALIZE, Task_LoadInitData, assetPath.GetDataPath(masterName));
			m_taskManager.Add((int)TASK_TYPE.INITIALIZE, Task_LoadInitData, assetPath.GetDataPath(categoryName));
			m_taskManager.Add((int)TASK_TYPE.INITIALIZE, Task_LoadInitData, assetPath.GetDataPath(labelName));
			m_taskManager.Add((int)TASK_TYPE.INITIALIZE, Task_ResourceLoadAll, assetPath);
		}

		public void UpdateSystem()
		{
			// 位相0(初期化)が実行中.
			if (!m_taskManager.IsEmpty( (int)TASK_TYPE.INITIALIZE ) )
			{
				// While initialization is pending no other series runs, so delayed plays queued
				// early wait until loading ends.
				m_taskManager.Execute( (int)TASK_TYPE.INITIALIZE, true );
				return;
			}

			int i, l;


			for (i = 1, l = (int)TASK_TYPE.MAX_NUM; i < l; i++)
			{
				m_taskManager.Execute( i, true );
			}
		}
		
		public bool Play(string label, float delayTime = 0.0f, int fadeInTime = 0) {
			
			if(label.Equals (USnd.USndDefine.LabelString.NON))
			{
				return false;
			}
			
			// A zero delay plays at once and returns PlaySound's result. Any other delay queues a
			// PLAY task and returns true immediately.
			if (Math2D.IsFlaotEqual(delayTime, 0.0f))
			{ 
				return PlaySound(label, fadeInTime);
			}

			// 遅延再生の場合は、タスクを積んで再生.
			SoundPlayData sd = new SoundPlayData(label, delayTime, fadeInTime);
			m_taskManager.Add((int)TASK_TYPE.PLAY, Task_PlaySound, sd);
			
			return true;
		}
		
		
		public bool OnPause(string label, int fadeOutTime = -1)
		{
			m_audioManager.OnPauseLabel(label, fadeOutTime);
			return true;
		}
		
		public bool OffPause(string label, int fadeInTime = -1)
		{
			m_audioManager.OffPauseLabel(label, fadeInTime);
			return true;
		}
		
		public bool Stop(string label, int fadeOutTime = -1)
		{
			m_audioManager.StopLabel(label, fadeOutTime);
			return true;
		}
		
		
		public bool StopCategory(USnd.USndDefine.Category category, int fadeOutTime = -1)
		{
			// The enum value indexes USndDefine.CategoryName to get the name passed to the
			// AudioManager.
			m_audioManager.StopCategory(USnd.USndDefine.CategoryName[(int)category], fadeOutTime);
			return true;
		}

		public bool StopAll(int fadeOutTime = -1)
		{
			m_audioManager.StopAll(fadeOutTime);
			return true;
		}

		public void SetVolume(float vol){
			// Uses master index 0, the same master that SetBGMVolume sets.
			m_audioManager.SetMasterVolume(USnd.USndDefine.MasterName[(int)0], vol, -1.0f);
		}
			        
		public void SetCategoryVolume(USnd.USndDefine.Category category, float vol){
			m_audioManager.SetCategoryVolume(USnd.USndDefine.CategoryName[(int)category], vol, -1.0f);
		}

		public void SetSEVolume(float vol) {
			// SE volume goes to master index 1, while BGM volume goes to index 0.
			m_audioManager.SetMasterVolume(USnd.USndDefine.MasterName[(int)1], vol, -1.0f);
		}

		public void SetBGMVolume(float vol) {
			m_audioManager.SetMasterVolume(USnd.USndDefine.MasterName[(int)0], vol, -1.0f);
		}

		public void Suspend() {}

		public void Resume() {}
		
		public bool IsSystemActive()
		{
			return m_systemActive;
		}

		public bool IsSystemError()
		{
			return m_systemError;
		}


		public bool IsLoading()
		{
			// True while any series-0 task remains, including tasks from a later LoadSoundResource
			// call.
			return !(m_taskManager.IsEmpty( (int)TASK_TYPE.INITIALIZE )) ;
		}

		/// <summary>
		/// Silencing zeroes both masters. Unsilencing restores seVolume and bgmVolume from the
		/// common save data, not from values held here.
		/// </summary>
		public void SetSilent(bool flag)
		{
			if (flag) {
				SetBGMVolume(0);
				SetSEVolume(0);
			} else {
				SetSEVolume(BomGameEngine.GetCommonWork().SaveData.seVolume);
				SetBGMVolume(BomGameEngine.GetCommonWork().SaveData.bgmVolume);
			}
		}

		/// <summary>
		/// 再生処理.
		/// </summary>
		protected bool PlaySound(string label, int fadeInTime = 0)
		{
			// nullチェック.
			if (label == null)		return false;
			
			// Returns false for a null label, for the NON label, or before Task_SystemActive has
			// run.
			if(label.Equals (USnd.USndDefine.LabelString.NON))
			{
				return false;
			}

			// 稼働していない場合は終了.
			if (!m_systemActive)	return false;

			// Returns true once Play has been called, whatever id it yields.
			int instnaceId = m_audioManager.Play(label, -1.0f);
			
			return true;
		}
		
		
		/// <summary>
		/// Creates a GameObject with an AudioManager once; if one already exists, the task finishes
		/// at once. On a null component it flags the error, drops every queued task in all series
		/// and destroys the object.
		/// </summary>
		private bool Task_AudioInit(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
			
			if (m_audioManager != null) {
				return true;
			}

			GameObject go = new GameObject();
			m_audioManager = go.AddComponent<AudioManager>();
			
			if(m_audioManager == null){
				m_systemError = true;
				m_taskManager.RemoveAll();
				if(go != null){
					GameObject.Destroy(go);
				}
			}
			return true;
		}
		
		/// <summary>
		/// Loads one settings XML, with an optional schema stored under the same key plus "_xsd".
		/// It then keeps returning false until the AudioManager's load status reads SUCCESS or
		/// FAILED. A null parameter returns false.
		/// </summary>
		private bool Task_LoadInitData(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
			if (tParam == null) {
				return false;
			}
			
			string xmlPath = (string)tParam;

			// Loading happens only on the first execution; later executions only poll the status.
			if (nExecNum == 1) {
				
				ResourceManager rm = BomGameEngine.GetInstance().GetResourceManager();

				// Xsdを読みこむ.
				MemoryStream xsdStream = null;
				string schemaKey = xmlPath + "_xsd";
				TextAsset schemaAsset = (TextAsset)rm.LoadAsset(schemaKey, typeof(TextAsset));
				if (schemaAsset != null) {
					xsdStream = new MemoryStream(schemaAsset.bytes);
				}
				
				// xmlを読みこむ.
				MemoryStream xmlStream = null;
				string xml = xmlPath;
				TextAsset xmlAsset = (TextAsset)rm.LoadAsset(xml, typeof(TextAsset));
				if (xmlAsset != null) {
					xmlStream = new MemoryStream(xmlAsset.bytes);
				}

				// With no XML asset the task ends at once and nothing is loaded.
				if (xmlStream == null) {
					return true;
				}

				// The kind is picked by substring, checked as master, then category, then label.
				// For example, "LabelSettings" matches neither of the first two and goes to
				// LoadLabelXml. A path matching none loads nothing, and only the status check
				// decides completion.
				if (0 <= xmlPath.IndexOf("Master") || 0 <= xmlPath.IndexOf("master")) {
					m_audioManager.LoadMasterXml(xmlStream, xsdStream);
				} else if (0 <= xmlPath.IndexOf("Category") || 0 <= xmlPath.IndexOf("category")) {
					m_audioManager.LoadCategoryXml(xmlStream, xsdStream);
				} else if (0 <= xmlPath.IndexOf("Label") || 0 <= xmlPath.IndexOf("label")) {
					m_audioManager.LoadLabelXml(AudioDefine.LOAD_XML_ID.INIT, xmlStream, xsdStream);
				} else {
					// do nothing.
				}
			}

			if (m_audioManager.GetLoadXmlStatus() == AudioDefine.LOAD_XML_STATUS.SUCCESS)
			{
				return true;
			}
			
			if (m_audioManager.GetLoadXmlStatus() == AudioDefine.LOAD_XML_STATUS.FAILED)
			{
				return true;
			}
			
			return false;
		}
		
		// クリップのロード.
		// MEMO: SE名とクリップ名は変化する可能性があるので、文字列結合で読み込みとインデックス番号を同時化させます。
		private bool Task_ResourceLoadAll(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
			// Does all its work on the first execution and completes in one step.
			if (nExecNum == 1) {
				AssetPath assetPath = (AssetPath)tParam;
				ResourceManager rm = BomGameEngine.GetInstance().GetResourceManager();
				
				// Clip names come from the label XML loaded under the INIT id; if there are none,
				// the task ends without attaching clips.
				string[] names = m_audioManager.GetAudioClipNameLoadId(AudioDefine.LOAD_XML_ID.INIT);
				
				if (names == null || names.Length == 0){
					return true;
				}
				
				List<AudioClip> tempAudioClipList = new List<AudioClip>(names.Length);
				foreach (string resNames in names) {
					string tempKey = string.Empty;
					// Boot bundle paths use the name as given, while other bundles add ".wav", so
					// "se_click" becomes GetDataPath("se_click.wav").
					if (BomType.ASSET_BUNDLES.BOOT == assetPath) {
						tempKey = assetPath.GetDataPath(resNames);
					}
					else {
						tempKey = assetPath.GetDataPath(resNames + ".wav");
					}

					UnityEngine.Object obj;
					obj = rm.LoadAsset(tempKey, typeof(AudioClip));
					// Clips that fail to load are skipped, so the array passed on can be shorter
					// than names.
					if (obj != null) {
						tempAudioClipList.Add((AudioClip)obj);
					}
				}
				
				if (0 < tempAudioClipList.Count) {
					m_audioManager.AddAudioClip(tempAudioClipList.ToArray());
				}
				// Links the loaded clips to their labels for the INIT load id.
				m_audioManager.SetAudioClipToLabelLoadId(AudioDefine.LOAD_XML_ID.INIT);
			}
			return true;
		}
		
		/// <summary>
		/// Last startup step that changes state; from here PlaySound accepts labels.
		/// </summary>
		private bool Task_SystemActive(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
			m_systemActive = true;
			return true;
		}

		/// <summary>
		/// Applies the saved SE and BGM volumes from the common save data.
		/// </summary>
		private bool Task_SetValume(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
			SetSEVolume (BomGameEngine.GetCommonWork().SaveData.seVolume);
			SetBGMVolume (BomGameEngine.GetCommonWork().SaveData.bgmVolume);
			return true;
		}
		
		private bool Task_PlaySound(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
			// A missing or wrong-typed parameter ends the task without playing.
			if (tParam == null || !(tParam is SoundPlayData)) {
				return true;
			}
			
			SoundPlayData splayData = (SoundPlayData)tParam;
			
			// 待ち時間がたっていない場合は、継続.
			if (fExecSec < splayData.delayTime) {
				// Returning false keeps the task queued, so it is checked again on the next
				// UpdateSystem. The sound plays on the first execution where fExecSec reaches
				// delayTime.
				return false;
			}
			
			// Calls AudioManager.Play directly rather than going through PlaySound.
			m_audioManager.Play(splayData.label, -1.0f);
			
			return true;
		}
	};
	
}
