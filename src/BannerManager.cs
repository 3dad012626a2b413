/*
 * Keeps a scene-wide list of banner objects keyed by string id and switches them on or off. Awake
 * stores the latest instance as the static accessor and hides every banner. ShowBanner and
 * HideBanner act on the first entry whose id matches and return its object, or null when none
 * matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BannerManager : MonoBehaviour {

	[Serializable]
	public class Banner {
		public string Id;
		public GameObject BannerPrefab;
	}

	private static BannerManager _sInstance;
	public List<Banner> Banners = new List<Banner>();
	
	#region Properties

	public static BannerManager Instance {
		get { return _sInstance; }
	}

	#endregion

	void Awake() {
		_sInstance = this;

		foreach(Banner b in Banners) {
			b.BannerPrefab.SetActive(false);
		}
	}
	
	public GameObject ShowBanner(string id) {
		foreach(Banner b in Banners) {
			if (b.Id == id) {
				// The popup sound plays only when a matching id is found, before the banner is
				// activated.
				AudioController.Play("sfx_ui_popup");
				b.BannerPrefab.SetActive(true);
				return b.BannerPrefab;
			}
		}
		return null;
	}
	
	public GameObject HideBanner(string id) {
		foreach(Banner b in Banners) {
			if (b.Id == id) {
				b.BannerPrefab.SetActive(false);
				return b.BannerPrefab;
			}
		}

		return null;
	}
	
	public void HideAllBanners() {
		foreach(Banner b in Banners) {
			b.BannerPrefab.SetActive(false);
		}
	}
}
