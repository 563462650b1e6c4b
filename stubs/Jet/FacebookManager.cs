// Stand-in for the social sign-in service (FacebookManager, FacebookMessage): never signed in, no messages; saved fields round-trip.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>A message from the inbox. The stand-in never receives any.</summary>
public class FacebookMessage
{
	public string m_From = string.Empty;
	public string m_Message = string.Empty;

	public bool HasMessageData()
	{
		return false;
	}

	public bool ContainsRandomGift()
	{
		return false;
	}

	public bool ClaimGift()
	{
		return false;
	}

	public bool SendGift()
	{
		return false;
	}
}

/// <summary>
/// Login asks a service that is not there, so the player stays signed out: IsLoggedIn() is false,
/// GetUsername() is "", there are no messages, and Gift/Request/Invite/Share send nothing.
/// Serialize writes back the fields DeSerialize read (all of them), so a save keeps them.
/// </summary>
public class FacebookManager : Jet.Singleton<FacebookManager>
{
	private JObject m_SavedFields = new JObject();
	private List<FacebookMessage> m_Messages = new List<FacebookMessage>();

	private FacebookManager()
	{
	}

	public bool IsLoggedIn()
	{
		return false;
	}

	public void Login()
	{
		Jet.Debug.Log("Social sign-in is not available");
	}

	public void Logout()
	{
	}

	public string GetUsername()
	{
		return string.Empty;
	}

	public void FetchMessages(bool showLoading)
	{
	}

	public List<FacebookMessage> GetMessagesForCurrentUser()
	{
		return m_Messages;
	}

	public void Gift()
	{
	}

	public void Request()
	{
	}

	public void Invite()
	{
	}

	public void Share()
	{
	}

	public void Serialize(ref JObject data)
	{
		foreach (JProperty property in m_SavedFields.Properties())
		{
			data[property.Name] = property.Value.DeepClone();
		}
	}

	public void DeSerialize(JToken data)
	{
		JObject fields = data as JObject;
		m_SavedFields = fields != null ? (JObject)fields.DeepClone() : new JObject();
	}
}
