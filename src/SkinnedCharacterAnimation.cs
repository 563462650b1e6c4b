/*
 * Adds remapped skinned clips to a character's Animation component under the names
 * AnimationMappings gives their IDs, then plays clips by name and scales their speed by each
 * remap's sync speed. Start must run before the other methods, since they use the component it
 * fetches. Update clears the current clip name once playback stops.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Animation))]
public class SkinnedCharacterAnimation : MonoBehaviour 
{
	public AnimationRemap[] m_Remaps  = new AnimationRemap[0];

	private Animation m_Animation;
	private string m_CurrentClipName = System.String.Empty;
	private Dictionary<string,AnimationRemap> m_RemapsByName  = new Dictionary<string, AnimationRemap>();
	
	[System.Serializable]public class AnimationRemap
	{
		public AnimationClip m_SkinnedAnimationClip; //The mesh replacement animation!
		public AnimationMappings.AnimationID m_RemapID  = AnimationMappings.AnimationID.Invalid; //the remapping to replace
		public float m_SyncSpeed = 1.0f;
		public bool m_ShouldHideProps = true;
		
		private AnimationRemap(){m_RemapID = AnimationMappings.AnimationID.Invalid; m_SyncSpeed = 1f;}
		//this is how we replace the animations. A second remap of the same ID is refused
	};
	
	// Use this for initialization
	void Start () 
	{
		m_Animation = GetComponent<Animation>();	
	
		// Entries with an Invalid ID are skipped.
		for(int i = 0; i < m_Remaps.Length; ++i)
		{
			//If we have a remap, it gets added to the id map
			if(m_Remaps[i].m_RemapID != AnimationMappings.AnimationID.Invalid)
			{
				if(m_RemapsByName.ContainsKey(AnimationMappings.GetAnimationName(m_Remaps[i].m_RemapID)))
				{
					Debug.LogError(("ALREADY HAVE ANIMATION REMAP FOR " + m_Remaps[i].m_RemapID + "  " +  gameObject.name));
				}
				else
				{
					m_Animation.AddClip(m_Remaps[i].m_SkinnedAnimationClip,AnimationMappings.GetAnimationName(m_Remaps[i].m_RemapID));					
					m_RemapsByName[AnimationMappings.GetAnimationName(m_Remaps[i].m_RemapID)] = m_Remaps[i];
				}
			}
		}
	}
	
	void Update()
	{
		if(IsAnimationFinished())
		{
			m_CurrentClipName = System.String.Empty;
		}
	}

	//Animation interface stuff
	public void PlayAnimation(string name, bool allowInterruption = false)
	{
		if(m_Animation == null) //We have no animation component!
		{
			return;
		}
		// Without allowInterruption nothing starts while any clip plays; with it, only a replay of
		// the clip already running is refused. Unknown names are ignored, and PlayMode.StopAll
		// stops any other clips.
		if(!allowInterruption && !IsAnimationFinished())
		{
			return;
		}
		if(m_CurrentClipName == name && !IsAnimationFinished())
		{
			return;
		}
		AnimationClip clip =  m_Animation.GetClip(name);
		if(clip != null)
		{
			m_CurrentClipName  = name;
			m_Animation.Play(name,PlayMode.StopAll);
		}
	}

	public string GetCurrentAnimation()
	{
		return m_Animation.clip.name;
	}

	public AnimationRemap GetCurrentRemap()
	{
		if(m_RemapsByName.ContainsKey(m_CurrentClipName))
		{
			return m_RemapsByName[m_CurrentClipName];
		}
		return null;
	}
	public bool HasAnimation(string name)
	{	
		AnimationClip clip =  m_Animation.GetClip(name);
		return clip != null;
	}
	
	public bool IsAnimationFinished()
	{
		if(!m_Animation.isPlaying)
		{
			return true;
		}
		
		return false;
	}
	/// <summary>
	/// Speed is clamped to 0..100, then multiplied by the remap's sync speed when that is above
	/// zero, so speed 2 with sync 0.5 sets 1. Names without a remap use sync 1.
	/// </summary>
	public void SetSpeedModifier(float speed)
	{
		if(!m_Animation.isPlaying)
		{
			return;
		}
		
		if(speed < 0)
		{
			speed = 0;
		}
		
		if(speed >100)
		{
			speed = 100;
		}
		
		float syncSpeed = GetSyncSpeed(m_CurrentClipName);
		
		if(syncSpeed > 0)
		{
			if(m_Animation[m_CurrentClipName] != null)
			{
				m_Animation[m_CurrentClipName].speed = speed * syncSpeed;
			}
		}
		else
		{
			if(m_Animation[m_CurrentClipName] != null)
			{
				m_Animation[m_CurrentClipName].speed = speed;
			}
		}
	}
	/// <summary>
	/// Returns the clip's effective speed with sync included, so after SetSpeedModifier(2) with
	/// sync 0.5 this gives 1. It gives 1 when nothing plays or when no state exists for the current
	/// name.
	/// </summary>
	public float GetSpeedModifier()
	{
		if(!m_Animation.isPlaying)
		{
			return 1;
		}
		
		if(m_Animation[m_CurrentClipName] != null)
		{
			return m_Animation[m_CurrentClipName].speed;
		}
		return 1;
	}	
	float GetSyncSpeed(string animationName)
	{
		if(m_RemapsByName.ContainsKey(animationName))
		{
			return m_RemapsByName[animationName].m_SyncSpeed;
		}
		return 1;
	}
	
}
