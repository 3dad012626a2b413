using UnityEngine;

/// <summary>
/// The level's perspective HUD: the character's stage, lit by DirectionLight, standing on the
/// world's ground, which LevelManager swaps in for each world.
/// </summary>
public class GameHUDPersp : MonoBehaviour
{
	public static GameHUDPersp Instance;

	public Light DirectionLight;
	public Transform GroundParent;

	private GroundHud _groundHud;

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	/// <summary>
	/// Replaces the current ground; the new one keeps its own local placement under GroundParent.
	/// </summary>
	public void SetGroundHud(GroundHud groundHud)
	{
		if (_groundHud != null)
		{
			Destroy(_groundHud.gameObject);
		}

		_groundHud = groundHud;
		_groundHud.transform.SetParent(GroundParent, false);
	}
}
