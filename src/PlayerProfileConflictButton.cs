/*
 * Shows a pulsing conflict button while the current profile has data or schema conflicts and is
 * not syncing online, and hides it otherwise. Showing and hiding also switch the map screen's
 * matching special button, and the collider follows the body so that clicks land only while it is
 * visible.
 */
using UnityEngine;

public class PlayerProfileConflictButton : MonoBehaviour
{
	public GameObject Body;

	public AnimationCurve PulseScaleCurve;

	private Transform _cachedBodyTransform;

	private Collider _cachedCollider;

	private Vector3 _originalBodyScale;

	private void Awake()
	{
		this._cachedBodyTransform = this.Body.transform;
		this._cachedCollider = base.GetComponent<Collider>();
		this._originalBodyScale = this._cachedBodyTransform.localScale;
	}

	private void Update()
	{
		if ((HomePlayerProfile.Instance.CurrentProfileHasConflicts || HomePlayerProfile.Instance.CurrentProfileHasSchemaConflicts) && !HomePlayerProfile.Instance.IsProfileOnlineSyncing)
		{
			// The curve is sampled at game time and scales only the x and y of the original body
			// scale.
			float pulseScale = this.PulseScaleCurve.Evaluate(Time.time);
			if (!this.Body.activeSelf)
			{
				this.Body.SetActive(true);
				MapScreen.Instance.ActivateSpecialButton(MapScreen.SpecialButtonsIndex.ProfileConflict);
			}
			this._cachedBodyTransform.localScale = Vector3.Scale(this._originalBodyScale, new Vector3(pulseScale, pulseScale, 1f));
		}
		else if (this.Body.activeSelf)
		{
			this.Body.SetActive(false);
			MapScreen.Instance.DeactivateSpecialButton(MapScreen.SpecialButtonsIndex.ProfileConflict);
		}
		this._cachedCollider.enabled = this.Body.activeSelf;
	}

	private void OnClick()
	{
		// A schema conflict takes priority and opens the NewVersion view with a forced update
		// instead of the conflict popup.
		if (HomePlayerProfile.Instance.CurrentProfileHasSchemaConflicts)
		{
			NewVersion newVersion = ViewManager.Instance.ShowView("NewVersion", null) as NewVersion;
			newVersion.ForceUpdate();
		}
		else
		{
			ViewManager.Instance.ShowView("PlayerProfileConflictPopup", null);
		}
	}
}
