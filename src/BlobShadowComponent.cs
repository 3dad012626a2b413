/*
 * Each frame, moves this object YOffset above a target's position and resets its rotation to a
 * fixed look straight down, computed once in Awake.
 */
using UnityEngine;

public class BlobShadowComponent : MonoBehaviour
{
	public Transform TransformToFollow;
	public float YOffset = 2.0f;
	Transform _cachedTransform;
	Quaternion _projectorRotation;
	
	void Awake()
	{
		_cachedTransform = transform;
		_projectorRotation = Quaternion.LookRotation(Vector3.down, Vector3.right);
	}
	
	void Update()
	{
		if(TransformToFollow != null)
		{
			_cachedTransform.position = new Vector3( TransformToFollow.position.x, TransformToFollow.position.y + YOffset , TransformToFollow.position.z );
		}
		
		_cachedTransform.rotation = _projectorRotation;
	}
}
