// Stand-in for the Jet framework's DictionaryManager: localised phrases per language from Resources, English as default and fallback.
using System.Collections.Generic;
using UnityEngine;

namespace Jet.SVG
{
	/// <summary>
	/// Phrase files: Resources/Dictionary/&lt;Language&gt;.txt, one phrase per line, "Tag&lt;TAB&gt;Phrase";
	/// the two characters \n in a phrase become a line break; lines without a tab are ignored; a
	/// later line for the same tag wins.
	/// Language names: SetLanguage takes the lower-case name the game passes ("english", "french",
	/// "italian", "german", "spanish", "portuguese", "turkish", "russian", "arabic", see
	/// PlayerProfile.SetLangauge); the file is that name with a capital first letter:
	/// English.txt, French.txt, Italian.txt, German.txt, Spanish.txt, Portuguese.txt, Turkish.txt,
	/// Russian.txt, Arabic.txt. English.txt is the default dictionary.
	/// GetPhrase(tag) looks in the current language, then in English, and gives null when neither
	/// has the tag. A language without a file shows English.
	/// </summary>
	public class DictionaryManager : Jet.Singleton<DictionaryManager>
	{
		public const string DEFAULT_LANGUAGE = "english";
		public const string DICTIONARY_FOLDER = "Dictionary/";

		public class PhraseDictionary
		{
			private string m_Language = DEFAULT_LANGUAGE;
			private Dictionary<string, string> m_Phrases = new Dictionary<string, string>();
			private Dictionary<string, string> m_DefaultPhrases = null;

			public PhraseDictionary()
			{
				m_DefaultPhrases = LoadPhrases(DEFAULT_LANGUAGE);
				m_Phrases = m_DefaultPhrases;
			}

			public void SetLanguage(string language)
			{
				string name = string.IsNullOrEmpty(language) ? DEFAULT_LANGUAGE : language.ToLowerInvariant();
				m_Language = name;
				m_Phrases = (name == DEFAULT_LANGUAGE) ? m_DefaultPhrases : LoadPhrases(name);
			}

			public string GetLanguage()
			{
				return m_Language;
			}

			public string GetPhrase(string tag)
			{
				if (tag == null)
				{
					return null;
				}

				string phrase;
				if (m_Phrases.TryGetValue(tag, out phrase))
				{
					return phrase;
				}
				if (m_DefaultPhrases.TryGetValue(tag, out phrase))
				{
					return phrase;
				}
				return null;
			}

			private static Dictionary<string, string> LoadPhrases(string language)
			{
				Dictionary<string, string> phrases = new Dictionary<string, string>();
				string fileName = char.ToUpperInvariant(language[0]) + language.Substring(1);
				TextAsset asset = Resources.Load(DICTIONARY_FOLDER + fileName, typeof(TextAsset)) as TextAsset;
				if (asset == null || string.IsNullOrEmpty(asset.text))
				{
					Jet.Debug.LogWarning("DictionaryManager: no phrases for language " + language);
					return phrases;
				}

				string[] lines = asset.text.Split('\n');
				foreach (string rawLine in lines)
				{
					string line = rawLine.TrimEnd('\r');
					int tab = line.IndexOf('\t');
					if (tab <= 0)
					{
						continue;
					}
					string tag = line.Substring(0, tab).Trim();
					if (tag.Length == 0)
					{
						continue;
					}
					phrases[tag] = line.Substring(tab + 1).Replace("\\n", "\n");
				}
				return phrases;
			}
		}

		private PhraseDictionary m_Dictionary = null;

		private DictionaryManager()
		{
		}

		public PhraseDictionary GetDictionary()
		{
			if (m_Dictionary == null)
			{
				m_Dictionary = new PhraseDictionary();
			}
			return m_Dictionary;
		}

		/// <summary>
		/// The phrase from the manager's default dictionary (the one GetDictionary gives, in the
		/// current language with English fallback); null when missing.
		/// </summary>
		public static string GetPhraseFromDefultDictionary(string tag)
		{
			return Instance().GetDictionary().GetPhrase(tag);
		}
	}
}
