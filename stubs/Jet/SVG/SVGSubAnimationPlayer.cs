// Stand-in for the Jet framework's SVG animation players: named sequences with a frame count from the view, run over time at 30 frames per second.
using System.Collections.Generic;
using UnityEngine;

namespace Jet.SVG
{
	/// <summary>One frame of a sequence (nothing is drawn, so a frame is only its index).</summary>
	public class SVGAnimationFrame
	{
		public int m_Index;

		public SVGAnimationFrame(int index)
		{
			m_Index = index;
		}
	}

	/// <summary>A named sequence of frames, as declared in a view.</summary>
	public class SVGAnimation<T> where T : SVGAnimationFrame
	{
		private string m_Name;
		private List<T> m_Frames = new List<T>();

		public SVGAnimation(string name, List<T> frames)
		{
			m_Name = name ?? string.Empty;
			if (frames != null)
			{
				m_Frames = frames;
			}
		}

		public string GetName()
		{
			return m_Name;
		}

		public int GetNumFrames()
		{
			return m_Frames.Count;
		}
	}

	/// <summary>
	/// Plays a layer's sequences (see SVGResource for how a view declares them). Time comes from
	/// Time.deltaTime through MenuRoot, which advances every player of each layer that is up once a
	/// frame, at FRAMES_PER_SECOND times the speed. The queue holds the playing entry first, then
	/// the queued ones; loops is the number of repeats after the first run (0 plays once, -1 loops
	/// until StopLooping). When the last entry ends the player is Finished and stays on the last
	/// frame of that sequence (GetNormalizedAnimFrame 1); Stop ends at once (frame 0).
	/// GetCurrentSequence gives the sequence playing or last played, or an empty one named "".
	/// </summary>
	public class SVGSubAnimationPlayer
	{
		public const float FRAMES_PER_SECOND = 30.0f;

		private class Entry
		{
			public SVGAnimation<SVGAnimationFrame> m_Sequence;
			public int m_Loops;
			public float m_Speed;
			public bool m_Flag;
			public float m_Delay;
		}

		private static readonly SVGAnimation<SVGAnimationFrame> s_NoSequence = new SVGAnimation<SVGAnimationFrame>(string.Empty, null);

		private string m_Name;
		private Dictionary<string, SVGAnimation<SVGAnimationFrame>> m_Sequences = new Dictionary<string, SVGAnimation<SVGAnimationFrame>>();
		private List<Entry> m_Queue = new List<Entry>();
		private SVGAnimation<SVGAnimationFrame> m_Current = null;
		private float m_Frame = 0.0f;

		public SVGSubAnimationPlayer(string name)
		{
			m_Name = name ?? string.Empty;
		}

		internal void AddSequence(string name, int frames)
		{
			List<SVGAnimationFrame> list = new List<SVGAnimationFrame>();
			for (int i = 0; i < frames; i++)
			{
				list.Add(new SVGAnimationFrame(i));
			}
			m_Sequences[name] = new SVGAnimation<SVGAnimationFrame>(name, list);
		}

		public bool HasSequence(string name)
		{
			return name != null && m_Sequences.ContainsKey(name);
		}

		public void PlaySequence(string name)
		{
			PlaySequence(name, 0, 1.0f, false, 0.0f);
		}

		public void PlaySequence(string name, int loops)
		{
			PlaySequence(name, loops, 1.0f, false, 0.0f);
		}

		public void PlaySequence(string name, int loops, float speed, bool flag)
		{
			PlaySequence(name, loops, speed, flag, 0.0f);
		}

		/// <summary>Drops the queue and plays the sequence now.</summary>
		public void PlaySequence(string name, int loops, float speed, bool flag, float delay)
		{
			m_Queue.Clear();
			m_Queue.Add(NewEntry(name, loops, speed, flag, delay));
			Begin();
		}

		public void QueueSequence(string name, int loops, float speed, bool flag)
		{
			QueueSequence(name, loops, speed, flag, 0.0f);
		}

		/// <summary>Plays the sequence after the ones queued, or now when nothing plays.</summary>
		public void QueueSequence(string name, int loops, float speed, bool flag, float delay)
		{
			m_Queue.Add(NewEntry(name, loops, speed, flag, delay));
			if (m_Queue.Count == 1)
			{
				Begin();
			}
		}

		/// <summary>Drops the queued entries; the one playing goes on.</summary>
		public void ClearSequenceQueue()
		{
			if (m_Queue.Count > 1)
			{
				m_Queue.RemoveRange(1, m_Queue.Count - 1);
			}
		}

		/// <summary>The playing entry plus the queued ones.</summary>
		public int GetQueueLength()
		{
			return m_Queue.Count;
		}

		public SVGAnimation<SVGAnimationFrame> GetCurrentSequence()
		{
			return m_Current ?? s_NoSequence;
		}

		public bool Finished()
		{
			return m_Queue.Count == 0;
		}

		public bool IsComplete()
		{
			return Finished();
		}

		/// <summary>Position in the current sequence, 0..1.</summary>
		public float GetNormalizedAnimFrame()
		{
			if (m_Current == null || m_Current.GetNumFrames() <= 0)
			{
				return 0.0f;
			}
			return Mathf.Clamp01(m_Frame / m_Current.GetNumFrames());
		}

		public void Stop()
		{
			m_Queue.Clear();
			m_Frame = 0.0f;
		}

		/// <summary>The playing entry ends after its current run.</summary>
		public void StopLooping()
		{
			if (m_Queue.Count > 0)
			{
				m_Queue[0].m_Loops = 0;
			}
		}

		/// <summary>Runs the player on by the given seconds.</summary>
		internal void Advance(float seconds)
		{
			while (m_Queue.Count > 0 && seconds > 0.0f)
			{
				Entry entry = m_Queue[0];
				if (entry.m_Delay > 0.0f)
				{
					float wait = Mathf.Min(entry.m_Delay, seconds);
					entry.m_Delay -= wait;
					seconds -= wait;
					if (entry.m_Delay > 0.0f)
					{
						return;
					}
				}

				int frames = entry.m_Sequence.GetNumFrames();
				float rate = FRAMES_PER_SECOND * entry.m_Speed;
				if (frames <= 0 || rate <= 0.0f)
				{
					EndEntry();
					continue;
				}

				float needed = (frames - m_Frame) / rate;
				if (seconds < needed)
				{
					m_Frame += seconds * rate;
					return;
				}
				seconds -= needed;
				if (entry.m_Loops != 0)
				{
					if (entry.m_Loops > 0)
					{
						entry.m_Loops--;
					}
					m_Frame = 0.0f;
				}
				else
				{
					m_Frame = frames;
					EndEntry();
				}
			}
		}

		private void EndEntry()
		{
			m_Queue.RemoveAt(0);
			if (m_Queue.Count > 0)
			{
				Begin();
			}
		}

		private void Begin()
		{
			m_Current = m_Queue[0].m_Sequence;
			m_Frame = 0.0f;
		}

		private Entry NewEntry(string name, int loops, float speed, bool flag, float delay)
		{
			SVGAnimation<SVGAnimationFrame> sequence;
			if (name == null || !m_Sequences.TryGetValue(name, out sequence))
			{
				Jet.Debug.LogWarning("SVGSubAnimationPlayer " + m_Name + ": no sequence named " + name);
				sequence = new SVGAnimation<SVGAnimationFrame>(name, null);
			}
			Entry entry = new Entry();
			entry.m_Sequence = sequence;
			entry.m_Loops = loops;
			entry.m_Speed = speed;
			entry.m_Flag = flag;
			entry.m_Delay = delay;
			return entry;
		}
	}
}
