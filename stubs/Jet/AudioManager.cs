// Stand-in for the Jet framework's AudioManager: plays nothing; keeps the mute state and a record of what was asked to play.
using System.Collections.Generic;

public class AudioManager : Jet.Singleton<AudioManager>
{
	public enum RequestType
	{
		eSFX,
		eDelayedSFX,
		eNarration,
		eMusic
	}

	/// <summary>One call asking for a sound; m_Muted tells whether its channel was muted then.</summary>
	public class AudioRequest
	{
		public RequestType m_Type;
		public string m_ID;
		public float m_Volume;
		public float m_Delay;
		public bool m_Loop;
		public bool m_Muted;
	}

	private bool m_SFXMuted = false;
	private bool m_MusicMuted = false;
	private List<AudioRequest> m_Requests = new List<AudioRequest>();

	private AudioManager()
	{
	}

	public void PlaySFX(string id, float volume = 1.0f, bool loop = false)
	{
		Record(RequestType.eSFX, id, volume, 0.0f, loop, m_SFXMuted);
	}

	public void PlayDelayedSX(string id, float delay, float volume = 1.0f)
	{
		Record(RequestType.eDelayedSFX, id, volume, delay, false, m_SFXMuted);
	}

	public void QueueNarration(string id, float delay = 0.0f)
	{
		Record(RequestType.eNarration, id, 1.0f, delay, false, m_SFXMuted);
	}

	public void PlayMusic(string id, float volume = 1.0f, bool loop = true)
	{
		Record(RequestType.eMusic, id, volume, 0.0f, loop, m_MusicMuted);
	}

	public void MuteSFX(bool mute)
	{
		m_SFXMuted = mute;
	}

	public bool IsSFXMuted()
	{
		return m_SFXMuted;
	}

	public void MuteMusic(bool mute)
	{
		m_MusicMuted = mute;
	}

	public bool IsMusicMuted()
	{
		return m_MusicMuted;
	}

	/// <summary>Every request since the manager was created, oldest first.</summary>
	public List<AudioRequest> GetRequests()
	{
		return m_Requests;
	}

	private void Record(RequestType type, string id, float volume, float delay, bool loop, bool muted)
	{
		AudioRequest request = new AudioRequest();
		request.m_Type = type;
		request.m_ID = id;
		request.m_Volume = volume;
		request.m_Delay = delay;
		request.m_Loop = loop;
		request.m_Muted = muted;
		m_Requests.Add(request);
	}
}
