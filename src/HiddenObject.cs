using UnityEngine;

//This script disables the visibility (renderer) and script component of the game object it is attatched to on start up

public class HiddenObject : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{
		// Needs a Renderer on this object; the script then turns itself off too.
		this.GetComponent<Renderer>().enabled = false;
		enabled = false;
	}
}
