/*
 * Fires random bursts of fireworks at random intervals while isPlaying is set. SetDelay picks a
 * delay between minSeqDelay and maxSeqDelay and schedules both itself and PlaySequenceFX after it,
 * so each burst schedules the next. Each burst shuffles both lists, then plays fireworks at
 * launcher positions, staggered by fireDelay.
 */
using UnityEngine;
using System.Collections.Generic;

public class FireworksController_Boston : MonoBehaviour {

	public List<ParticleSystem> Fireworks = new List<ParticleSystem>();
	public List<GameObject> Launchers = new List<GameObject>();
	public float minSeqDelay = 5f;
	public float maxSeqDelay = 10f;
	public float fireDelay = 0.4f;
	public int minFireworksQty = 1;
	private float _delay;
    [HideInInspector]
    public bool isPlaying = true;
	
	private void Start()
	{
		SetDelay();
	}
	
	private void SetDelay()
	{
        if (isPlaying)
        {
		_delay = Random.Range(minSeqDelay,maxSeqDelay);
		Invoke("SetDelay",_delay);
		Invoke("PlaySequenceFX",_delay);
        }
	}
	
	private void PlaySequenceFX()
	{
        if (isPlaying)
        {
		ShuffleFireworkList();
		ShuffleLauncherList();
		// Integer Random.Range excludes its upper bound, so with 5 fireworks and a minimum of 1,
		// between 1 and 4 play.
		int qtyFireWorkToPlay = Random.Range(minFireworksQty,Fireworks.Count);
		for(int i = 0;i < qtyFireWorkToPlay;i++)
		{
			SetAndPlay(i);
		}
        }
	}
	
	
	private void SetAndPlay(int index)
	{
		int launcherIndex = index;
		Debug.Log(index);
		Debug.Log("launcherCount = " + Launchers.Count);
		// Fireworks beyond the number of launchers go to a randomly chosen launcher.
		if(Launchers.Count <= index)
		{
			Debug.Log("aaaaaaaaaaaaaaaaa");
			launcherIndex = Random.Range(0,Launchers.Count);
		}
		//set launcher and play firework
		Transform firework = Fireworks[index].gameObject.transform;
		// Staggers starts: with fireDelay 0.4, the third firework (index 2) starts 0.8 seconds
		// after the first.
		Fireworks[index].startDelay = fireDelay * index;
		Fireworks[index].Play();
		firework.position = Launchers[launcherIndex].transform.position;
		firework.rotation= Launchers[launcherIndex].transform.rotation;
	}
	
	/// <summary>
	/// Fisher–Yates shuffle: each step swaps the last unshuffled item with a random one at or
	/// before it.
	/// </summary>
	private void ShuffleFireworkList()
	{
		System.Random rng = new System.Random();
		int n = Fireworks.Count;  
	    while (n > 1) {  
	        n--;  
	        int k = rng.Next(n + 1);  
	        ParticleSystem pfx = Fireworks[n];
	        Fireworks[n] = Fireworks[k];
	        Fireworks[k] = pfx;
	    }
	}
	
	private void ShuffleLauncherList()
	{
		System.Random rng = new System.Random();
		int n = Launchers.Count;  
	    while (n > 1) {  
	        n--;  
	        int k = rng.Next(n + 1);  
	        GameObject launcher = Launchers[n];
	        Launchers[n] = Launchers[k];
	        Launchers[k] = launcher;
	    }
	}
}
