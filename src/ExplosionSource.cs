/*
 * Pushes nearby Boov objects with a 2D explosion that grows stronger when Explode is called
 * repeatedly. Each call adds IntensityStep to an intensity ratio that scales the minimum radius
 * and force, capped at their maximums. Update lets the ratio decay back toward 1.
 */
using UnityEngine;

public class ExplosionSource : MonoBehaviour {

	public float MinExplosionForce;
	
	public float MinExplosionRadius;
	
	public float MaxExplosionForce;
	
	public float MaxExplosionRadius;
	
	public float IntensityStep;
	
	private Transform _cachedTransform;
	
	/// <summary>
	/// Starts at 0 and is raised to 1 on the first Update.
	/// </summary>
	private float _intensityRatio;
	
	private float _proportionalRadius;
	
	private float _proportionalForce;

	
	public void Awake()
	{
		this._cachedTransform = this.transform;
	}
	
	public void Update()
	{
		// At or below 1 the ratio is pinned to 1; above 1 it drops by one per second of game time.
		if (this._intensityRatio <= 1)
		{
			this._intensityRatio = 1;
		}
		else
		{
			_intensityRatio -= Time.deltaTime;
		}
	}
	
	public void Explode()
	{
		this._intensityRatio += this.IntensityStep;
		
		// Example: with a ratio of 1 and a step of 0.5, the ratio becomes 1.5, so a minimum radius
		// of 2 gives 3, unless the maximum radius is lower.
		this._proportionalRadius = this.MinExplosionRadius * this._intensityRatio;
		this._proportionalForce = this.MinExplosionForce * this._intensityRatio;

		
		if (this._proportionalRadius >= this.MaxExplosionRadius)
		{
			this._proportionalRadius = this.MaxExplosionRadius;
		}
		
		if (this._proportionalForce >= this.MaxExplosionForce)
		{
			this._proportionalForce = this.MaxExplosionForce;
		}
		
		
		Collider2D[] overlapCircleCollider = Physics2D.OverlapCircleAll(this._cachedTransform.position, this._proportionalRadius);
		

		foreach (var hit in overlapCircleCollider)
		{
			// Only colliders whose GameObject carries a Boov component receive the force.
			if (hit.gameObject.GetComponent<Boov>() != null)
			{
				hit.gameObject.GetComponent<Rigidbody2D>().AddExplosionForce(this._proportionalForce, this._cachedTransform.position, 10);
			}
		}

	}
	
}
