/*
 * Map element for a progression gate. It shows or hides the gate model and the car parked on the
 * island, starts the leaving-car object, and on click opens a popup only when the player's
 * progression is stopped at this gate. Gate must be assigned before a click, since its Id is read.
 */
using UnityEngine;

public class ProgressionGateMapElement : MapElement 
{
	public GameObject MapGate;
	public Transform PlayerIconTransform;
	public GameObject CarOnIsland;
	public GameObject CarLeaving;

	public ProgressionGate Gate{get; set;}

	private void Awake()
	{
		//hide on awake, better error prevention		
		MapGate.SetActive(false);
		CarOnIsland.SetActive(false);
	}

	public override Transform GetPlayerIconTransform()
	{
		return PlayerIconTransform;
	}

	public void ShowProgressionGateCompletedAnimation()
	{
		CarLeaving.SetActive(true);
	}

	public override void PerformClick()
	{
		ShowProgressionGatePopup();
	}

	public void ShowProgressionGatePopup()
	{
		// Only the gate the profile is currently blocked at responds; clicks on any other gate do
		// nothing.
		if(HomePlayerProfile.Progression.ProgressionGate && HomePlayerProfile.Progression.ProgressionGateId == Gate.Id)
		{
			// Minor players get the popup variant whose view name ends in NoFBRequest.
			if(!AppPersistentData.General.IsAgeMinor)
			{
				ViewManager.Instance.ShowView("ProgressionGatePopup");				
			}
			else
			{
				ViewManager.Instance.ShowView("ProgressionGatePopupNoFBRequest");				
			}
		}
	}

	public void ShowGateOnMap()
	{
		gameObject.SetActive(true);
		MapGate.SetActive(true);
		CarOnIsland.SetActive(true);
	}

	public void HideGateOnMap(bool hideCar = true)
	{
		gameObject.SetActive(false);
		MapGate.SetActive(false);
		// Passing false keeps the parked car object active while the gate is hidden.
		CarOnIsland.SetActive(!hideCar);
	}
}
