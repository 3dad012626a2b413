/*
 * Plays an idle virus particle loop from Start and, on ExpandVirus, shows an activation burst and
 * stops the idle loop 0.6 seconds later via Invoke.
 */
using UnityEngine;

public class BoovirusFX : MonoBehaviour {
	public ParticleSystem VirusIdle;
	public ParticleSystem VirusActivation;
	
	void Start () 
	{
		ActivateVirus();
	}
    public void ActivateVirus()
    {
        VirusActivation.gameObject.SetActive(false);
        VirusIdle.Play();
    }
	
    public void DeactivateVirus()
    {
        VirusIdle.Stop();
    }
	
	public void ExpandVirus()
	{
        VirusActivation.gameObject.SetActive(true);
        VirusActivation.Play();
		Invoke("DisableIdleFX",0.6f);
	}
	
	private void DisableIdleFX()
	{
        VirusIdle.Stop();
	}
}
