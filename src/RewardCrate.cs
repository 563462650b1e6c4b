/*
 * Shows the daily reward crate, larger for the large crate, whenever one is available. It moves
 * the camera to the crate when the crate appears and claims it on tap.
 */
using UnityEngine;
using Jet;

public class RewardCrate : MonoBehaviour
{
	private Renderer m_Renderer;
	private bool m_Enabled;

	void Start ()
	{
		m_Renderer = GetComponent<Renderer>();
	}

	void Update ()
	{
		if (Jet.Singleton<DailyRewardsManager>.Instance().IsLargeCrateAvailable())
		{
			// The camera moves only when the crate goes from hidden to shown, not on every frame.
			if (!m_Enabled)
			{
				FocusOnCrate();
			}
			
			m_Enabled = true;
			transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
		}
		else if (Jet.Singleton<DailyRewardsManager>.Instance().IsSmallCrateAvailable())
		{
			if (!m_Enabled)
			{
				FocusOnCrate();
			}
			
			m_Enabled = true;
			transform.localScale = Vector3.one;
		}
		else
		{
			m_Enabled = false;
		}

		m_Renderer.enabled = m_Enabled;
	}
	
	private void FocusOnCrate()
	{
		CameraController.GetInstance().SetFocusOnLocation(true, transform.position, true);
	}

	public bool OnTap()
	{
		if (!m_Enabled)
		{
			return false;
		}
		
		Jet.Singleton<DailyRewardsManager>.Instance().ClaimCrate();
		
		return true;
	}
}
