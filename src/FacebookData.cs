/*
 * Holds string key/value pairs that can be built from or written to a "key:value,key:value" text,
 * and saved into a JObject as one JSON string under an optimised ID. Parse and ToString use the
 * same format, so ToString on the pairs a=1 and b=2 yields "a:1,b:2", and parsing that text
 * restores both pairs.
 */
using System.Collections.Generic;
using System.Text;

using Jet.Social;

using Newtonsoft.Json.Linq;

public class FacebookData 
{
	private Dictionary<string, string> m_Data = new Dictionary<string, string>();

	public FacebookData()
	{ }

	public FacebookData( string data )
	{
		Parse( data );
	}

	public void AddData(string key, string value)
	{
		m_Data.Add( key, value );
	}

	public void Clear()
	{
		m_Data.Clear();
	}

	public void Parse( string data )
	{
		// Every comma-separated pair must contain a colon, or keyValPair[1] throws. Text after a
		// second colon is dropped, and a key already present makes Add throw.
		string[] datumPairs = data.Split(new char[] { ',' } );
		foreach( string datumPair in datumPairs )
		{
			string[] keyValPair = datumPair.Split(new char[] { ':' });
			m_Data.Add (keyValPair[0],keyValPair[1]);
		}
	}

	public bool ContainsKey( string key )
	{
		return m_Data.ContainsKey(key);
	}

	public string this[string index]
	{
		get
		{
			return m_Data[index];
		}
		set 
		{
			m_Data[index] = value;
		}
	}			

	public void Serialize( ref JObject data )
	{
		if( m_Data.Count > 0 )
		{
			data[ SaveGameFormat.GetOptimisedID("fbData") ] = Newtonsoft.Json.JsonConvert.SerializeObject( m_Data );
		}
	}

	public void DeSerialize( JToken data )
	{
		JToken FacebookDataToken = data[ SaveGameFormat.GetOptimisedID("fbData") ];
		if( FacebookDataToken != null )
		{
			m_Data = Newtonsoft.Json.JsonConvert.DeserializeObject< Dictionary<string, string> >(FacebookDataToken.ToString());	
		}
	}

	public override string ToString()
	{
		StringBuilder stringBuilder = new StringBuilder();

		foreach( KeyValuePair<string,string> datumPair in m_Data )
		{
			stringBuilder.AppendFormat( "{0}:{1},",datumPair.Key, datumPair.Value );
		}

		if( m_Data.Count > 0 )
			stringBuilder.Remove( stringBuilder.Length - 1, 1 );

		return stringBuilder.ToString();
	}
}
