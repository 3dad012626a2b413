// Stands in for the 2D Toolkit asset's tk2dUIManager: the one UI manager (made on first use of Instance), keeping its
// UI cameras and whether UI input is on, and raising OnInputUpdate each frame for the controls that follow input.
using System;
using System.Collections.Generic;
using UnityEngine;

public class tk2dUIManager : MonoBehaviour
{
	static tk2dUIManager sInstance;

	public List<Camera> uiCameras = new List<Camera>();
	public bool InputEnabled = true;

	public event Action OnInputUpdate;
	public event Action<float> OnScrollWheelChange;

	public static tk2dUIManager Instance__NoCreate
	{
		get
		{
			if (sInstance == null)
			{
				sInstance = (tk2dUIManager)FindObjectOfType(typeof(tk2dUIManager));
			}
			return sInstance;
		}
	}

	public static tk2dUIManager Instance
	{
		get
		{
			if (Instance__NoCreate == null)
			{
				sInstance = new GameObject("tk2dUIManager").AddComponent<tk2dUIManager>();
			}
			return sInstance;
		}
	}

	void Awake()
	{
		if (sInstance == null)
		{
			sInstance = this;
		}
	}

	void OnDestroy()
	{
		if (sInstance == this)
		{
			sInstance = null;
		}
	}

	void Update()
	{
		if (OnInputUpdate != null)
		{
			OnInputUpdate();
		}
	}

	// A simulated click presses and releases at once, so no item is ever left pressed to clear.
	public void OverrideClearAllChildrenPresses(tk2dUIItem item)
	{
	}

	public Camera GetUICameraForControl(GameObject go)
	{
		foreach (Camera uiCamera in uiCameras)
		{
			if (uiCamera != null && (uiCamera.cullingMask & (1 << go.layer)) != 0)
			{
				return uiCamera;
			}
		}
		return Camera.main;
	}
}
