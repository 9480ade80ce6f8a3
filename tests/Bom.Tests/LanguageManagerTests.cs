/*
 * Checks how LanguageManager turns "lang:"-prefixed keys into text: the current language's text, a
 * fallback when that language is not supported, and the input returned unchanged when no text
 * exists.
 */
using System;
using System.IO;
using LORBERIA;
using UnityEngine;
using Xunit;

namespace Bom.Tests
{
	// "lang:key" texts from a LanguageData XML file (rows: key, language, text, language, text...).
	[Collection("Engine")]
	public class LanguageManagerTests
	{
		readonly LanguageManager m_manager = new LanguageManager();

		/// <summary>
		/// xUnit builds a new instance for each test, so engine state is reset and assetsPath is
		/// set before Load reads the data from TestAssets.
		/// </summary>
		public LanguageManagerTests()
		{
			PlayerLoop.Reset();
			PlayerLoop.assetsPath = Path.Combine(AppContext.BaseDirectory, "TestAssets");
			m_manager.SetLanguageData(LanguageData.Load("Lang/LanguageData"));
		}

		[Fact]
		public void GetLang_TextOfTheCurrentLanguage()
		{
			m_manager.SetCurrentLanguage(SystemLanguage.English);
			Assert.Equal("Start", m_manager.GetLang("lang:title.start"));
			m_manager.SetCurrentLanguage(SystemLanguage.Japanese);
			Assert.Equal("スタート", m_manager.GetLang("lang:title.start"));
		}

		[Fact]
		public void GetLang_UnsupportedLanguageFallsBackToTheDefault()
		{
			// With only Japanese supported, the English request below is expected to get the
			// Japanese text.
			m_manager.SetSupportedLanguages(SystemLanguage.Japanese);
			m_manager.SetCurrentLanguage(SystemLanguage.English);
			Assert.Equal("スタート", m_manager.GetLang("lang:title.start"));
		}

		[Fact]
		public void GetLang_MissingKeyAndPlainTextComeBackAsThemselves()
		{
			// An unknown key comes back without its "lang:" prefix, and null gives an empty
			// string.
			Assert.Equal("title.none", m_manager.GetLang("lang:title.none"));
			Assert.Equal("Start", m_manager.GetLang("Start"));
			Assert.Equal(string.Empty, m_manager.GetLang(null));
		}
	}
}
