/*
 * Spins its object about the z axis at 90 degrees per second, one full turn every four seconds.
 */
using UnityEngine;

public class LoadingIcon : MonoBehaviour
{
	Transform _cachedTransform;

	void Awake()
	{
		_cachedTransform = gameObject.transform;
	}

	void Update()
	{
		_cachedTransform.Rotate(new Vector3(0, 0, 90) * Time.deltaTime);
	}
}
