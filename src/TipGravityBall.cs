/*
 * Keeps a bubble particle effect lined up with a pelvis joint. Awake starts the bubbles and caches
 * both transforms, and Start clears the object's local Y rotation. Each frame, Update copies the
 * joint's local position and rotation onto the effect's local transform.
 */
using UnityEngine;

public class TipGravityBall : MonoBehaviour
{
    public ParticleSystem BubbleEffects;
    public GameObject Joint_Pelvis;
	
	private Transform _pelvis_transform;
	private Transform _effectTransform;
	
    // Use this for initialization
    void Awake()
    {
        BubbleEffects.Play();
		
		_pelvis_transform = Joint_Pelvis.transform;
        _effectTransform = BubbleEffects.transform;
    }
	
	void Start()
	{
		transform.localEulerAngles = new Vector3( transform.localEulerAngles.x, 0f, transform.localEulerAngles.z );
	}

    // Update is called once per frame
    void Update()
    {
		_effectTransform.localPosition = new Vector3( _pelvis_transform.localPosition.x, _pelvis_transform.localPosition.y, _pelvis_transform.localPosition.z );

        _effectTransform.localRotation = _pelvis_transform.localRotation;
    }

    public void PlayEffects()
    {
        BubbleEffects.Play();
    }
}
