/*
 * Keeps a stack of shown views, where a screen replaces what is under it and a popup sits on top
 * with an input blocker behind it. ShowView resolves a name (A/B override first, then alias),
 * takes the cached instance or instantiates the matching prefab, and ShowPreparedView pushes the
 * current view onto _history before showing the new one. RequestClose, which views call for
 * themselves, pops history and restores visibility. Update deactivates the blocker one frame after
 * a close and turns a tap that both starts and ends on the blocker into Back. Aliases resolve only
 * after Awake has run.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ViewManager : MonoBehaviour
{
	public Camera Camera;
	public GameObject ScreenInputBlocker;
	public GenericPopup GenericPopup;
	public GameObject GenericPopupButton;

	/// <summary>
	/// The view last closed through RequestClose, so that IsAnimatingView still reports its closing
	/// transition.
	/// </summary>
	private View _previousView;
	private View _currentView;
	private View _currentScreen;
	private Transform _managerTransform;
	private GameObject _inputBlocker;
	/// <summary>
	/// Set by ClearInputBlocker and consumed by the next Update; SetInputBlocker resets it, so a
	/// popup shown in the same frame keeps the blocker.
	/// </summary>
	private bool _clearInputBlocker;
	/// <summary>
	/// Records whether the press began on the blocker; a close needs both the press and the release
	/// to land on it.
	/// </summary>
	private bool _mouseDownOutsideView;

	private static ViewManager sInstance;

	public List<View> ViewList = new List<View>();
	public List<AliasEntry> Aliases = new List<AliasEntry>();
	public bool EnableBlur = true;

	/// <summary>
	/// Views beneath the current one, with the last entry the one that returns on close; Shown
	/// tells the restore loop whether to reactivate the entry.
	/// </summary>
	private List<HistoryItem> _history = new List<HistoryItem>();
	private Dictionary<string, View> _cachedViews = new Dictionary<string, View>();
	private Dictionary<string, string> _cachedAliases = new Dictionary<string, string>();

	public View CurrentView
	{
		get { return _currentView; }
	}

	public View CurrentScreen
	{
		get { return _currentScreen; }
	}

	public GameObject InputBlocker
	{
		get { return _inputBlocker; }
	}

	public static ViewManager Instance
	{
		get
		{
			if (sInstance == null)
			{
				sInstance = new ViewManager();
			}
			return sInstance;
		}
	}

	private void Awake()
	{
		sInstance = this;
		_managerTransform = transform;
		// A later entry with the same alias overwrites an earlier one.
		for (int i = 0; i < Aliases.Count; i++)
		{
			AliasEntry entry = Aliases[i];
			_cachedAliases[entry.Alias] = entry.MapToViewName;
		}
	}

	private void Update()
	{
		if (_clearInputBlocker)
		{
			_clearInputBlocker = false;
			if (_inputBlocker != null && _inputBlocker.gameObject != null)
			{
				_inputBlocker.gameObject.SetActive(false);
			}
		}

		// Close the current view when the user taps outside of it
		if (_currentView != null && !_currentView.IsAnimating)
		{
			if (Input.GetMouseButtonDown(0))
			{
				_mouseDownOutsideView = IsPositionOutsideView(Input.mousePosition);
			}
			if (Input.GetMouseButtonUp(0) && _mouseDownOutsideView && IsPositionOutsideView(Input.mousePosition))
			{
				Back();
			}
		}
	}

	public bool IsAnimatingView()
	{
		return (_previousView != null && _previousView.IsAnimating) || (_currentView != null && _currentView.IsAnimating);
	}

	public View ShowView(string name, Action<View> onClosedCallback = null)
	{
		View view = GetView(LookupViewName(name));
		ShowPreparedView(view);
		if (onClosedCallback != null)
		{
			Action<View> handler = null;
			// The handler unsubscribes itself before calling back, so the callback runs once even
			// if a cached view is shown again.
			handler = v => { view.OnClosed -= handler; onClosedCallback(v); };
			view.OnClosed += handler;
		}
		return view;
	}

	public GenericPopup ShowGenericPopup(string title, string body = "", Action okCallback = null, Action cancelCallback = null)
	{
		GenericPopup popup = Instantiate(GenericPopup, _managerTransform.position, Quaternion.identity) as GenericPopup;
		popup.transform.parent = _managerTransform;
		popup.Init(Instance);
		popup.Text = body;
		popup.Title = title;
		popup.FitText();
		ShowPreparedView(popup);
		// Subscribed after the view is shown; a null callback adds nothing.
		popup.OnAccept += okCallback;
		popup.OnCancel += cancelCallback;
		return popup;
	}

	public bool Back()
	{
		if (_currentView != null)
		{
			_currentView.OnBack();
			return true;
		}
		return false;
	}

	public void Clear(string downToViewName = null)
	{
		// Each view closes through its own Close (callbacks, transition, then deactivated or destroyed),
		// which pops one history entry. With a name that is never reached, this closes everything; a
		// view that closes only later, or refuses, ends the clear.
		while (_currentView != null && (downToViewName == null || _currentView.Name != downToViewName))
		{
			View view = CurrentView;
			view.Close();
			if (CurrentView == view)
			{
				break;
			}
		}
	}

	public void ClearCache()
	{
		foreach (KeyValuePair<string, View> cachedView in _cachedViews)
		{
			Destroy(cachedView.Value);
		}
		_cachedViews.Clear();
	}

	private string LookupViewName(string name)
	{
		// An override wins over an alias, and the alias lookup uses the requested name, not the
		// override; a name with neither is used as is.
		string viewName = Database.Instance.ABTestingData.GetViewOverride(name);
		if (viewName != null)
		{
			return viewName;
		}
		if (_cachedAliases.TryGetValue(name, out viewName))
		{
			return viewName;
		}
		return name;
	}

	private void ShowPreparedView(View viewToShow)
	{
		if (_currentView != null)
		{
			_currentView.LoseFocus();
		}

		if (viewToShow.Type == View.ViewTypes.Screen)
		{
			if (_currentView != null)
			{
				// The outgoing view is stored as shown, so closing this screen reactivates it.
				_history.Add(new HistoryItem(_currentView, true));

				// Hide everything down to the previous screen
				int index = _history.Count - 1;
				HistoryItem item;
				// Deactivates entries from the top down, stopping after the first screen or at the
				// bottom. With history [ScreenA, PopupB] and PopupC current, showing ScreenD
				// pushes PopupC, then deactivates PopupC, PopupB and ScreenA.
				do
				{
					item = _history[index];
					item.View.ViewGameObject.SetActive(false);
					index--;
				} while (item.View.Type != View.ViewTypes.Screen && index >= 0);
			}
			_currentScreen = viewToShow;
		}
		else
		{
			if (_currentView != null)
			{
				// Only a screen beneath a popup is stored as shown; a popup beneath a popup is
				// stored as not shown, and the restore loop in RequestClose applies that flag.
				if (_currentView.Type == View.ViewTypes.Screen)
				{
					_history.Add(new HistoryItem(_currentView, true));
				}
				else
				{
					_history.Add(new HistoryItem(_currentView, false));
				}
			}
			// Popups sit 100 units in front of the manager on z, keeping x and y.
			viewToShow.ViewTransform.position = new Vector3(viewToShow.ViewTransform.position.x, viewToShow.ViewTransform.position.y, _managerTransform.position.z - 100f);
			SetInputBlocker(viewToShow.ViewTransform);
		}

		viewToShow.Show();
		_currentView = viewToShow;
		// Only views flagged Cached are stored, keyed by Name, so GetView returns the same
		// instance later.
		if (_currentView.Cached)
		{
			AddViewToCache(_currentView);
		}
	}

	public bool RequestClose(View viewToClose)
	{
		// Only the current view may close; Clear relies on the false result to stop.
		if (CurrentView != viewToClose)
		{
			return false;
		}

		_previousView = _currentView;

		// Restore everything down to the previous screen
		if (_currentView.Type == View.ViewTypes.Screen && _history.Count > 0)
		{
			int index = _history.Count - 1;
			HistoryItem item;
			do
			{
				item = _history[index];
				item.View.ViewGameObject.SetActive(item.Shown);
				index--;
			} while (item.View.Type != View.ViewTypes.Screen && index >= 0);
		}

		if (_history.Count > 0)
		{
			_currentView = _history[_history.Count - 1].View;
			// When the view coming back is a popup, the blocker stays active.
			if (_currentView.Type == View.ViewTypes.Screen)
			{
				_currentScreen = _currentView;
				ClearInputBlocker();
			}
			_history.RemoveAt(_history.Count - 1);
		}
		else
		{
			// Empty history means nothing is left showing.
			ClearInputBlocker();
			_currentView = null;
			_currentScreen = null;
		}

		if (_currentView != null)
		{
			_currentView.RecoverFocus();
		}
		return true;
	}

	private View GetView(string viewName)
	{
		View view = GetViewFromCache(viewName);
		if (view == null)
		{
			// Find returns null when no prefab has the resolved name.
			View prefab = ViewList.Find(v => v != null && v.Name == viewName);
			view = Instantiate(prefab, _managerTransform.position, Quaternion.identity) as View;
			view.transform.parent = _managerTransform;
			view.Init(Instance);
		}
		return view;
	}

	private void AddViewToCache(View view)
	{
		_cachedViews[view.Name] = view;
	}

	private View GetViewFromCache(string viewName)
	{
		View view = null;
		_cachedViews.TryGetValue(viewName, out view);
		return view;
	}

	private void SetInputBlocker(Transform popupPosition)
	{
		// Centred on the manager in x and y, 10 units further along z than the popup.
		Vector3 position = new Vector3(_managerTransform.position.x, _managerTransform.position.y, popupPosition.position.z + 10f);
		if (_inputBlocker == null)
		{
			_inputBlocker = Instantiate(ScreenInputBlocker, position, Quaternion.identity) as GameObject;
			_inputBlocker.transform.parent = _managerTransform;
		}
		_inputBlocker.transform.position = position;
		_clearInputBlocker = false;
		_inputBlocker.SetActive(true);
	}

	private bool IsPositionOutsideView(Vector3 mousePosition)
	{
		Ray ray = Camera.ScreenPointToRay(mousePosition);
		RaycastHit hit;
		// Only a first hit on the blocker itself counts as outside; a hit on the popup's collider,
		// or no hit, counts as inside.
		if (Physics.Raycast(ray, out hit, Camera.farClipPlane) && hit.collider.gameObject == _inputBlocker)
		{
			return true;
		}
		return false;
	}

	private void ClearInputBlocker()
	{
		_clearInputBlocker = true;
	}

	private class HistoryItem
	{
		public View View;
		public bool Shown;

		public HistoryItem(View view, bool shown)
		{
			View = view;
			Shown = shown;
		}
	}

	[Serializable]
	public class AliasEntry
	{
		public string Alias;
		public string MapToViewName;
	}
}
