// Stand-in for the Jet framework's SVGText: a text element keeping its text, dictionary tag, fill colour and teletype reveal; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace Jet.SVG
{
	public enum SVGTextBoxType
	{
		SVGTextBox_None,
		SVGTextBox_Fit,
	}

	/// <summary>Formats for SetNumber, which takes a number of seconds.</summary>
	public enum SVGTextNumberFormat
	{
		/// <summary>Hours, minutes, seconds from the first non-zero unit: "1h 2m 5s", "2m 5s", "5s".</summary>
		SVGTextNumberFormat_hHmMsS,
		/// <summary>The two largest units from the first non-zero one: "1d 3h", "1h 2m", "2m 5s", "5s".</summary>
		SVGTextNumberFormat_dD_hH_mM_sS_Longest2,
	}

	/// <summary>
	/// SetTextTag shows the tag's phrase from DictionaryManager (the tag itself when there is no
	/// phrase); GetText gives back what is shown. Touch looks the phrase up again (after a language
	/// change). A teletype reveal shows the text at TELETYPE_CHARS_PER_SECOND from
	/// TriggerTeleTypeReveal; SetTeleTypingEnabled(false) ends it at once.
	/// </summary>
	public class SVGText : SVGEntity
	{
		public const float TELETYPE_CHARS_PER_SECOND = 40.0f;

		private string m_Text = string.Empty;
		private string m_Tag = null;
		private Color m_FillColour = Color.white;
		private SVGTextBoxType m_TextBoxType = SVGTextBoxType.SVGTextBox_None;

		private bool m_TeleTyping = false;
		private float m_TeleTypeStartTime = 0.0f;

		public SVGText()
		{
		}

		/// <summary>A copy of the template's own state (text, tag, colour, rect), without children or parent.</summary>
		public SVGText(SVGText template)
		{
			CopyFrom(template);
			m_Text = template.m_Text;
			m_Tag = template.m_Tag;
			m_FillColour = template.m_FillColour;
			m_TextBoxType = template.m_TextBoxType;
		}

		public void SetText(string text)
		{
			m_Tag = null;
			m_Text = text ?? string.Empty;
		}

		public void SetTextTag(string tag)
		{
			m_Tag = tag;
			m_Text = LookUp(tag);
		}

		public string GetText()
		{
			return m_Text;
		}

		public string GetTextTag()
		{
			return m_Tag;
		}

		public void Touch()
		{
			if (m_Tag != null)
			{
				m_Text = LookUp(m_Tag);
			}
		}

		public void SetFillColour(Color colour)
		{
			m_FillColour = colour;
		}

		public void SetTextBoxType(SVGTextBoxType type)
		{
			m_TextBoxType = type;
		}

		public void SetNumber(int seconds, SVGTextNumberFormat format)
		{
			SetText(FormatTime(seconds, format));
		}

		public void TriggerTeleTypeReveal()
		{
			m_TeleTyping = true;
			m_TeleTypeStartTime = Time.time;
		}

		public void SetTeleTypingEnabled(bool enabled)
		{
			if (!enabled)
			{
				m_TeleTyping = false;
			}
		}

		public bool IsTeleTyping()
		{
			if (m_TeleTyping && (Time.time - m_TeleTypeStartTime) * TELETYPE_CHARS_PER_SECOND >= m_Text.Length)
			{
				m_TeleTyping = false;
			}
			return m_TeleTyping;
		}

		private static string LookUp(string tag)
		{
			if (tag == null)
			{
				return string.Empty;
			}
			string phrase = DictionaryManager.Instance().GetDictionary().GetPhrase(tag);
			return phrase ?? tag;
		}

		internal static string FormatTime(int seconds, SVGTextNumberFormat format)
		{
			if (seconds < 0)
			{
				seconds = 0;
			}
			int days = seconds / 86400;
			int hours = (seconds / 3600) % 24;
			int minutes = (seconds / 60) % 60;
			int secs = seconds % 60;

			List<string> parts = new List<string>();
			if (format == SVGTextNumberFormat.SVGTextNumberFormat_hHmMsS)
			{
				hours += days * 24;
				if (hours > 0)
				{
					parts.Add(hours + "h");
				}
				if (hours > 0 || minutes > 0)
				{
					parts.Add(minutes + "m");
				}
				parts.Add(secs + "s");
				return string.Join(" ", parts);
			}

			int[] values = { days, hours, minutes, secs };
			string[] units = { "d", "h", "m", "s" };
			int first = 0;
			while (first < 3 && values[first] == 0)
			{
				first++;
			}
			for (int i = first; i < values.Length && parts.Count < 2; i++)
			{
				parts.Add(values[i] + units[i]);
			}
			return string.Join(" ", parts);
		}
	}
}
