// Stand-in for the USnd audio library's AudioManager, written from the game's SoundEngine. It plays nothing: it reads
// the master, category and label settings (XML, checked against the schema when one is given), keeps the clips by
// name, the volumes and their fades, and what is playing with its fades and pauses.
//   <MasterSettings>   <Master name="BGM" volume="1" />                                   ... </MasterSettings>
//   <CategorySettings> <Category name="BGM" volume="1" maxNum="1" />                       ... </CategorySettings>
//   <LabelSettings>    <Label name="BG_MENU" category="BGM" clip="bg_menu" loop="true" fadeIn="0" fadeOut="0.5" /> ... </LabelSettings>
// Only the element names count (the root's name does not); attributes other than name may be left out (volume 1,
// maxNum 0 = no limit, loop false, fades 0). Times are seconds in the XML and in the float arguments, milliseconds in
// the int arguments; a negative time means the label's own. A category at its maxNum stops its oldest sound for a new
// one; a sound that does not loop ends at the manager's next Update.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using UnityEngine;

namespace USnd
{
	public class AudioManager : MonoBehaviour
	{
		/// <summary>A volume that moves linearly to a target over a time.</summary>
		class Volume
		{
			public float value;
			float m_from;
			float m_target;
			float m_time;
			float m_duration;

			public Volume(float v) { value = m_target = v; }

			public bool IsMoving { get { return value != m_target; } }

			public void Set(float target, float seconds)
			{
				m_from = value;
				m_target = target;
				m_time = 0f;
				m_duration = seconds;
				if (seconds <= 0f) value = target;
			}

			public void Update(float deltaTime)
			{
				if (!IsMoving) return;
				m_time += deltaTime;
				value = m_time >= m_duration ? m_target : m_from + (m_target - m_from) * (m_time / m_duration);
			}
		}

		class Category
		{
			public Volume volume = new Volume(1f);
			public int maxNum;
		}

		class Label
		{
			public string name;
			public string category;
			public string clip;
			public bool loop;
			public float fadeIn;
			public float fadeOut;
			public AudioDefine.LOAD_XML_ID loadId;
			public AudioClip audioClip;
		}

		class Sound
		{
			public Label label;
			public Volume fade;
			public bool paused;
			public bool pauseAtSilence;
			public bool stopAtSilence;
		}

		readonly Dictionary<string, Volume> m_masters = new Dictionary<string, Volume>();
		readonly Dictionary<string, Category> m_categories = new Dictionary<string, Category>();
		readonly Dictionary<string, Label> m_labels = new Dictionary<string, Label>();
		readonly Dictionary<string, AudioClip> m_clips = new Dictionary<string, AudioClip>();
		readonly List<Sound> m_sounds = new List<Sound>();
		AudioDefine.LOAD_XML_STATUS m_loadXmlStatus;
		int m_nextId;

		//------------------------------------------------
		// settings
		public void LoadMasterXml(Stream xml, Stream xsd)
		{
			Load(xml, xsd, "Master", e =>
			{
				Master(Attr(e, "name")).Set(Float(e, "volume", 1f), 0f);
			});
		}

		public void LoadCategoryXml(Stream xml, Stream xsd)
		{
			Load(xml, xsd, "Category", e =>
			{
				Category category = GetCategory(Attr(e, "name"));
				category.volume.Set(Float(e, "volume", 1f), 0f);
				category.maxNum = (int)Float(e, "maxNum", 0f);
			});
		}

		public void LoadLabelXml(AudioDefine.LOAD_XML_ID id, Stream xml, Stream xsd)
		{
			Load(xml, xsd, "Label", e =>
			{
				Label label = new Label();
				label.name = Attr(e, "name");
				label.category = e.GetAttribute("category");
				label.clip = e.GetAttribute("clip");
				label.loop = e.GetAttribute("loop") == "true";
				label.fadeIn = Float(e, "fadeIn", 0f);
				label.fadeOut = Float(e, "fadeOut", 0f);
				label.loadId = id;
				m_labels[label.name] = label;
			});
		}

		public AudioDefine.LOAD_XML_STATUS GetLoadXmlStatus() { return m_loadXmlStatus; }

		/// <summary>The clips named by the labels of that load that are not held yet.</summary>
		public string[] GetAudioClipNameLoadId(AudioDefine.LOAD_XML_ID id)
		{
			List<string> names = new List<string>();
			foreach (Label label in m_labels.Values)
			{
				if (label.loadId == id && !string.IsNullOrEmpty(label.clip) && !m_clips.ContainsKey(label.clip) && !names.Contains(label.clip))
				{
					names.Add(label.clip);
				}
			}
			return names.ToArray();
		}

		public void AddAudioClip(AudioClip[] clips)
		{
			foreach (AudioClip clip in clips)
			{
				m_clips[clip.name] = clip;
			}
		}

		public void SetAudioClipToLabelLoadId(AudioDefine.LOAD_XML_ID id)
		{
			foreach (Label label in m_labels.Values)
			{
				if (label.loadId == id && !string.IsNullOrEmpty(label.clip))
				{
					m_clips.TryGetValue(label.clip, out label.audioClip);
				}
			}
		}

		public void RemoveAll()
		{
			m_sounds.Clear();
			m_labels.Clear();
			m_clips.Clear();
			m_categories.Clear();
			m_masters.Clear();
		}

		//------------------------------------------------
		// volumes
		public void SetMasterVolume(string name, float volume, float fadeTime) { Master(name).Set(volume, fadeTime); }

		public void SetCategoryVolume(string name, float volume, float fadeTime) { GetCategory(name).volume.Set(volume, fadeTime); }

		/// <summary>The master's volume now (for tests).</summary>
		public float GetMasterVolume(string name) { return Master(name).value; }

		/// <summary>The category's volume now (for tests).</summary>
		public float GetCategoryVolume(string name) { return GetCategory(name).volume.value; }

		//------------------------------------------------
		// playing
		/// <summary>Starts the label; its id, or -1 for a label not loaded.</summary>
		public int Play(string labelName, float fadeInTime)
		{
			Label label;
			if (labelName == null || !m_labels.TryGetValue(labelName, out label)) return -1;

			Category category = string.IsNullOrEmpty(label.category) ? null : GetCategory(label.category);
			if (category != null && 0 < category.maxNum)
			{
				List<Sound> inCategory = m_sounds.FindAll(s => s.label.category == label.category);
				for (int i = 0; i <= inCategory.Count - category.maxNum; i++)
				{
					m_sounds.Remove(inCategory[i]);
				}
			}

			Sound sound = new Sound();
			sound.label = label;
			float fade = fadeInTime < 0f ? label.fadeIn : fadeInTime;
			sound.fade = new Volume(fade > 0f ? 0f : 1f);
			sound.fade.Set(1f, fade);
			m_sounds.Add(sound);
			return ++m_nextId;
		}

		public void StopLabel(string labelName, int fadeOutTime) { FadeOut(s => s.label.name == labelName, fadeOutTime, false); }

		public void StopCategory(string categoryName, int fadeOutTime) { FadeOut(s => s.label.category == categoryName, fadeOutTime, false); }

		public void StopAll(int fadeOutTime) { FadeOut(s => true, fadeOutTime, false); }

		public void OnPauseLabel(string labelName, int fadeOutTime) { FadeOut(s => s.label.name == labelName, fadeOutTime, true); }

		public void OffPauseLabel(string labelName, int fadeInTime)
		{
			foreach (Sound sound in m_sounds)
			{
				if (sound.label.name != labelName || !(sound.paused || sound.pauseAtSilence)) continue;
				sound.paused = sound.pauseAtSilence = false;
				sound.fade.Set(1f, fadeInTime < 0 ? sound.label.fadeIn : fadeInTime / 1000f);
			}
		}

		/// <summary>Whether the label is sounding: started, not paused, not yet stopped or faded out (for tests).</summary>
		public bool IsPlayingLabel(string labelName)
		{
			return m_sounds.Exists(s => s.label.name == labelName && !s.paused);
		}

		/// <summary>The labels sounding, in the order they started (for the host's screen).</summary>
		public List<string> GetPlayingLabels()
		{
			return m_sounds.FindAll(s => !s.paused).ConvertAll(s => s.label.name);
		}

		void FadeOut(Predicate<Sound> match, int fadeOutTime, bool pause)
		{
			foreach (Sound sound in m_sounds.FindAll(match))
			{
				if (sound.paused) { if (!pause) m_sounds.Remove(sound); continue; }
				sound.pauseAtSilence = pause;
				sound.stopAtSilence = !pause;
				sound.fade.Set(0f, fadeOutTime < 0 ? sound.label.fadeOut : fadeOutTime / 1000f);
				EndFade(sound);
			}
		}

		// a sound faded to silence for a stop or a pause is stopped or paused
		void EndFade(Sound sound)
		{
			if (sound.fade.IsMoving || 0f < sound.fade.value) return;
			if (sound.stopAtSilence) m_sounds.Remove(sound);
			else if (sound.pauseAtSilence) { sound.paused = true; sound.pauseAtSilence = false; }
		}

		void Update()
		{
			float deltaTime = Time.deltaTime;
			foreach (Volume master in m_masters.Values) master.Update(deltaTime);
			foreach (Category category in m_categories.Values) category.volume.Update(deltaTime);
			foreach (Sound sound in m_sounds.ToArray())
			{
				if (sound.paused) continue;
				sound.fade.Update(deltaTime);
				EndFade(sound);
				if (!sound.label.loop && !sound.stopAtSilence && !sound.pauseAtSilence) m_sounds.Remove(sound);
			}
		}

		//------------------------------------------------
		Volume Master(string name)
		{
			Volume volume;
			if (!m_masters.TryGetValue(name, out volume)) m_masters[name] = volume = new Volume(1f);
			return volume;
		}

		Category GetCategory(string name)
		{
			Category category;
			if (!m_categories.TryGetValue(name, out category)) m_categories[name] = category = new Category();
			return category;
		}

		void Load(Stream xml, Stream xsd, string elementName, Action<XmlElement> read)
		{
			try
			{
				XmlReaderSettings settings = new XmlReaderSettings();
				if (xsd != null)
				{
					settings.Schemas.Add(null, XmlReader.Create(xsd));
					settings.ValidationType = ValidationType.Schema;
				}
				XmlDocument doc = new XmlDocument();
				using (XmlReader reader = XmlReader.Create(xml, settings))
				{
					doc.Load(reader);
				}
				foreach (XmlElement e in doc.GetElementsByTagName(elementName))
				{
					read(e);
				}
				m_loadXmlStatus = AudioDefine.LOAD_XML_STATUS.SUCCESS;
			}
			catch (Exception e) when (e is XmlException || e is XmlSchemaException || e is FormatException)
			{
				Debug.LogWarning("USnd: " + elementName + " settings not read: " + e.Message);
				m_loadXmlStatus = AudioDefine.LOAD_XML_STATUS.FAILED;
			}
		}

		static string Attr(XmlElement e, string name)
		{
			string value = e.GetAttribute(name);
			if (value.Length == 0) throw new FormatException("<" + e.Name + "> without " + name);
			return value;
		}

		static float Float(XmlElement e, string name, float defaultValue)
		{
			string value = e.GetAttribute(name);
			return value.Length == 0 ? defaultValue : float.Parse(value, CultureInfo.InvariantCulture);
		}
	}
}
