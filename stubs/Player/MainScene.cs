// The "Main" scene (menus and map): its root objects with the game's own components. The managers that last the run
// sit on GameFlowManager's root (kept across loads; a rebuilt Main discards its copy before the rest wakes); the
// cameras and the ViewManager with its views on the "Main" root. The views are prefabs
// built once (MainViews.Table: one per view name the code opens, carrying its view class) with the parts their code
// reaches: buttons wired as tk2d buttons (tk2dUIItem.SimulateClick sends the handler), lists, the age gate's wheels,
// the map's level bubbles. MainViews.BuildViewManager(root, names) serves other scenes too (the Level scene's own views
// are shaped in LevelScene.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Player
{
	public static partial class Scenes
	{
		static void BuildMain()
		{
			GameObject flow = new GameObject("GameFlowManager");
			flow.AddComponent<GameFlowManager>();
			flow.AddComponent<AppPersistentData>();
			flow.AddComponent<Database>();
			flow.AddComponent<HomePlayerProfile>();
			// The Facebook objects a request carries: a life and a progression gate's key.
			flow.AddComponent<ServerCommandManager>().LifeFacebookIdDefault = "life";
			flow.AddComponent<PurchasesManager>();
			flow.AddComponent<LifeSystem>();
			flow.AddComponent<SupersonicAdsManager>().VideoProviders = new VideoAdProvider[] { flow.AddComponent<SupersonicAdsProvider>() };
			flow.AddComponent<StatsKeeper>();
			flow.AddComponent<AchievementManager>();
			flow.AddComponent<RewardFeedBackManager>();
			flow.AddComponent<ProgressionGateManager>().ProgressionGateKeyFacebookIdDefault = "gate_key";
			flow.AddComponent<SwrveService>();
			flow.AddComponent<HelpshiftManager>().CallbackGameObject = flow.AddComponent<HomeHelpshiftGameObject>();
			flow.AddComponent<AvatarImageManager>();
			// The local notifications the game schedules, by name (no texts: no device shows them here).
			flow.AddComponent<HomeLocalNotificationManager>().ListNotification = new[] { "LifeRefill", ProgressionGateManager.kProgressionGateNotificationId,
				"ProgressionGateNotification_NextChallenge" }.Select(n => new NotificationLocalManager.NotificationData { NotificationName = n }).ToArray();
			flow.AddComponent<GCMPushNotification>();
			flow.AddComponent<ADMPushNotification>();
			flow.AddComponent<FileLogger>();
			// The audio toolkit's controller, which the scene holds for the sounds the game plays.
			flow.AddComponent<AudioController>();
			MainViews.BuildDebugMenu(flow);
			MainViews.BuildWorldMap(flow.AddComponent<WorldMap>());
			Placeholders.Fill(flow);
			// The characters ship with the game; the wheel's bundle and the worlds past the first come from the CDN shipped
			// with the data (Resources/CDN: its dictionary and blank bundle files): the wheel's from the start, each world's
			// once the last level of the world before is done (its levels stay hidden until the bundle is there).
			BundleManager bundles = Resources.Load<BundleManager>("BundleManager");
			bundles.MasterBundleListAlwaysInGame = Character.kAvailableCharacters.ToList();
			bundles.BundleServerPath = Engine.ResourcesRoot + "/CDN";
			bundles.DictionaryName = "dictionary.xml";
			bundles.BundleExtention = "bundle";
			bundles.MasterBundleList = new List<string> { "World2", "World3", "World4", "WheelOfSmek" };
			bundles.SubBundleList = bundles.MasterBundleList.Select(b => new BundleManager.aString { Value = new[] { b } }).ToArray();
			bundles.CustomBundleData = new[] { new BundleData.CustomSingleBundleData { LevelMinLimit = 1, LevelMaxLimit = 1 },
				new BundleData.CustomSingleBundleData { LevelMinLimit = 3, LevelMaxLimit = 3 },
				new BundleData.CustomSingleBundleData { LevelMinLimit = 4, LevelMaxLimit = 4 }, new BundleData.CustomSingleBundleData() };

			GameObject main = new GameObject("Main");
			// The menus' effects: coins and gift opening in the reward popup, a character's reveal in the picker.
			FXHelper effects = main.AddComponent<FXHelper>();
			foreach (string name in new[] { "FX_CoinUI", "GiftOpening", "CharacterReveal", "LockReveal" })
				effects.EffectPrefabs.Add(new FXHelper.Effect { Name = name, Fx = Resources.Load<ParticleSystem>("FX/" + name) });
			// The map's tutorial (rising stars) shows the generic banner.
			main.AddComponent<BannerManager>().Banners.Add(new BannerManager.Banner { Id = "GenericFTUEBanner", BannerPrefab = MainViews.Banner(main) });
			MainViews.NewCamera("MainCamera", main);
			Camera uiCamera = MainViews.NewCamera("UICamera", main);
			// In front of the popups, which the ViewManager brings 100 units towards it.
			uiCamera.transform.localPosition = new Vector3(0f, 0f, -500f);
			MainViews.BuildViewManager(main, MainViews.Table.Keys.Except(MainViews.LevelOnly)).Camera = uiCamera;
			Placeholders.Fill(main);
		}
	}

	public static class MainViews
	{
		// Every view name the code opens, with its view class (View or GenericPopup where the game has none).
		public static readonly Dictionary<string, Type> Table = new Dictionary<string, Type>
		{
			{ "About", typeof(AboutMenu) },
			{ "AskFriendsForLivesPopup", typeof(AskFriendsForLivesPopup) },
			{ "AskFriendsForSlushPopup", typeof(AskFriendsForSlushPopup) },
			{ "BuyLivesMenu", typeof(BuyLivesMenu) },
			{ "CDN_Downloading", typeof(CDN_Downloading) },
			{ "CDN_Failed", typeof(CDN_Failed) },
			{ "CDN_MoreLevel", typeof(CDN_Morelevel) },
			{ "CDN_Success", typeof(CDN_Success) },
			{ "CoinPackSuggestionPopup", typeof(CoinPackSuggestionPopup) },
			{ "FeelingBoovieBanner", typeof(FeelingBoovieBanner) },
			{ "GetCoinsMenu", typeof(CoinStoreInList) },
			{ "GiveLivesPopup", typeof(GiveLivesMenu) },
			{ "GoalBanner", typeof(GoalBanner) },
			{ "IAPDisclaimer", typeof(IAPDisclaimer) },
			{ "IAPResultPopup", typeof(IAPResultPopup) },
			{ "IncentiveFacebookConnectPopup", typeof(IncentiveFacebookConnectPopup) },
			{ "IncentiveFacebookInviteFriendsPopup", typeof(IncentiveFacebookInviteFriendsPopup) },
			{ "LevelFailContinue", typeof(LevelFailContinue) },
			{ "LevelFailQuit", typeof(LevelFailContinue) },
			{ "LevelPassMenu", typeof(LevelPassMenu) },
			{ "LevelPassSlushiousMenu", typeof(LevelPassSlushiousMenu) },
			{ "LevelQuitWarning", typeof(LevelQuitWarning) },
			{ "MainMenu", typeof(MainMenu) },
			{ "MapScreen", typeof(MapScreen) },
			{ "MessageCenterPopup", typeof(MessageCenterMenu) },
			{ "MessagePopup", typeof(MessagePopup) },
			{ "NewVersion", typeof(NewVersion) },
			{ "NewWorldUnlockedPopup", typeof(NewWorldUnlockedPopup) },
			{ "NotificationConfirmationPopup", typeof(NotificationConfirmationPopup) },
			{ "PauseMenu", typeof(PauseMenu) },
			{ "PlayerProfileConflictPopup", typeof(PlayerProfileConflictPopup) },
			{ "PlayerProfileSwitchPopup", typeof(PlayerProfileSwitchPopup) },
			{ "ProgressionGatePopup", typeof(ProgressionGatePopupWithFriends) },
			{ "ProgressionGatePopupNoFBRequest", typeof(ProgressionGatePopup) },
			{ "RateThisAppPopup", typeof(RateThisAppPopup) },
			{ "RechargePowerUpPopup", typeof(RechargePowerUpPopup) },
			{ "RewardItemPopup", typeof(RewardItemPopup) },
			{ "SelectCharacterPopup", typeof(SelectCharacter) },
			{ "ServerDownPopup", typeof(GenericPopup) },
			{ "Settings", typeof(OptionsMenu) },
			{ "SlushiousChallengePopup", typeof(SlushiousChallengePopup) },
			{ "SpecialOfferMenu", typeof(SpecialOfferMenu) },
			{ "StarsMenu", typeof(StarsMenu) },
			{ "TheaterPopup", typeof(TheaterPopup) },
		};

		// The views only a level opens; the Level scene's ViewManager has them.
		public static readonly string[] LevelOnly = { "FeelingBoovieBanner", "GoalBanner", "LevelFailContinue", "LevelFailQuit", "LevelPassMenu",
			"LevelPassSlushiousMenu", "LevelQuitWarning", "PauseMenu", "RechargePowerUpPopup" };

		static readonly string[] sScreens = { "IAPDisclaimer", "MainMenu", "MapScreen" };
		static int sLevelCount;
		static int sMiniLevelCount;
		static List<int> sGates = new List<int>();

		public static GameObject Banner(GameObject root)
		{
			return Part(root.transform, "GenericFTUEBanner", typeof(GenericFTUEBanner));
		}

		// A pixel-perfect camera (one unit a pixel), tagged with its name.
		public static Camera NewCamera(string tag, GameObject root)
		{
			Camera camera = Part(root.transform, tag, typeof(Camera)).GetComponent<Camera>();
			camera.gameObject.tag = tag;
			camera.orthographicSize = Screen.height / 2f;
			return camera;
		}

		// The levels of the map, Resources/Levels/Level<N>.json from 1 up, shared out in order by four worlds (the
		// achievements name worlds 1 to 4, so each needs a level: four levels at least); world W is closed by the
		// progression gate Resources/Levels/Gate<W>.json where there is one. The mini map's levels are
		// Resources/Levels/Level <N>_LS.json from 300 up (the names the mini map event's data lists).
		public static void BuildWorldMap(WorldMap map)
		{
			List<Level> levels = new List<Level>();
			for (Level level; (level = Resources.Load<Level>("Levels/Level" + (levels.Count + 1))) != null; )
				levels.Add(level);
			map.Worlds = new List<WorldMap.World>();
			map.MiniWorld = new WorldMap.World { Id = "MiniWorld", Levels = new List<Level>() };
			for (Level level; (level = Resources.Load<Level>("Levels/Level " + (300 + map.MiniWorld.Levels.Count) + "_LS")) != null; )
				map.MiniWorld.Levels.Add(level);
			sMiniLevelCount = map.MiniWorld.Levels.Count;
			for (int w = 0; w < 4; w++)
				map.Worlds.Add(new WorldMap.World
				{
					Id = "World" + (w + 1),
					Levels = levels.GetRange(w * levels.Count / 4, (w + 1) * levels.Count / 4 - w * levels.Count / 4),
					Gate = Resources.Load<ProgressionGate>("Levels/Gate" + (w + 1)),
				});
			map.MaxLevel = sLevelCount = levels.Count;
			sGates = map.Worlds.Where(w => w.Gate != null).Select(w => w.Levels.Count > 0 ? levels.IndexOf(w.Levels[w.Levels.Count - 1]) + 1 : 0).ToList();
		}

		// The debug menu (tap DebugMenu: OnDebugClick shows or hides the menu generated at its start): one section per
		// DebugSection class, and the widget prefabs - a header, and a slider, a button (tap: OnClick) and a label per field.
		public static void BuildDebugMenu(GameObject root)
		{
			GameObject go = Part(root.transform, "DebugMenu", typeof(DebugMenu));
			DebugMenu menu = go.GetComponent<DebugMenu>();
			Button(go, go, "OnDebugClick");
			menu.GeneratedMenu = Part(go.transform, "GeneratedMenu", null).transform;
			menu.GeneratedMenu.gameObject.SetActive(false);
			foreach (Type section in typeof(DebugSection).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(DebugSection))))
				((DebugSection)Part(go.transform, section.Name, section).GetComponent(section)).SectionName = section.Name.Substring("DebugSection".Length);
			menu.HeaderObject = Resources.Load<DebugFieldHeader>("Debug/Header").gameObject;
			menu.FieldSlider = Resources.Load<DebugFieldSlider>("Debug/Slider").gameObject;
			menu.FieldButton = Resources.Load<DebugFieldButton>("Debug/Button").gameObject;
			Button(menu.FieldButton, menu.FieldButton, "OnClick");
			menu.FieldLabel = Resources.Load<DebugFieldLabel>("Debug/Label").gameObject;
		}

		// The map's top bar: the lives box (tap: BuyLives) and the coins box (tap: BuyCoins).
		static void BuildTopBar(GameObject root)
		{
			InMenusTopBar bar = Part(root.transform, "TopBar", typeof(InMenusTopBar)).GetComponent<InMenusTopBar>();
			bar.LifeContainer = Part(bar.transform, "LivesBox", typeof(NewLivesBox), typeof(EaseInEaseOutAnimator)).GetComponent<NewLivesBox>();
			bar.LifeContainer.LifeAmount = Label(bar.LifeContainer.transform, "LifeAmount", "");
			bar.LifeContainer.Chrono = Part(bar.LifeContainer.transform, "Chrono", typeof(tk2dTextMesh));
			bar.LifeContainer.AddButton = Button(bar.LifeContainer.gameObject, Part(bar.LifeContainer.transform, "AddButton", null), "BuyLives");
			bar.VirtualCurrencyContainer = Part(bar.transform, "CoinsBox", typeof(VirtualCurrencyBox)).GetComponent<VirtualCurrencyBox>();
			Button(bar.VirtualCurrencyContainer.gameObject, Part(bar.VirtualCurrencyContainer.transform, "AddButton", null), "BuyCoins");
		}

		// A ViewManager under root with one view prefab per name.
		public static ViewManager BuildViewManager(GameObject root, IEnumerable<string> names)
		{
			ViewManager manager = Part(root.transform, "ViewManager", typeof(ViewManager)).GetComponent<ViewManager>();
			foreach (string name in names)
				manager.ViewList.Add(ViewPrefab(name, Table[name]));
			manager.GenericPopup = (GenericPopup)ViewPrefab("GenericPopup", typeof(GenericPopup));
			// The blocker behind a popup covers the screen: a tap outside the popup lands on it.
			BoxCollider blocker = Resources.Load<BoxCollider>("ScreenInputBlocker");
			blocker.size = new Vector3(Screen.width, Screen.height, 1f);
			manager.ScreenInputBlocker = blocker.gameObject;
			return manager;
		}

		// The view prefab of that name, built once (Resources keeps it for the run): the class, the parts its code
		// reaches, then blank placeholders for the other inspector references.
		static View ViewPrefab(string name, Type type)
		{
			GameObject go = Resources.Load<GameObject>("Views/" + name);
			View view = go.GetComponent<View>();
			if (view != null)
				return view;
			view = (View)go.AddComponent(type);
			view.Name = name;
			view.Type = sScreens.Contains(name) ? View.ViewTypes.Screen : View.ViewTypes.Popup;
			Shape(view);
			if (view.Type == View.ViewTypes.Popup)
			{
				// Popups open and close with the distort effects (0.3 s), growing to full size and shrinking away: OnShown and
				// OnClosed come at their end.
				GameObject overlay = Part(go.transform, "WhiteOverlay", null);
				overlay.SetActive(false);
				TransitionDistortOpen open = go.AddComponent<TransitionDistortOpen>();
				open.TransitionEffectType = TransitionEffect.TransitionType.Show;
				open.ObjectTransform = go.transform;
				open.WhiteOverlay = overlay;
				open.Duration = 0.3f;
				open.XCurve = open.YCurve = AnimationCurve.Linear(0f, 0f, 0.3f, 1f);
				TransitionDistortClose close = go.AddComponent<TransitionDistortClose>();
				close.TransitionEffectType = TransitionEffect.TransitionType.Close;
				close.ObjectTransform = go.transform;
				close.WhiteOverlay = overlay;
				close.Duration = 0.3f;
				close.XCurve = close.YCurve = AnimationCurve.Linear(0f, 1f, 0.3f, 0f);
			}
			Placeholders.Fill(go);
			// The age gate's wheels have no scrollbar: one would cancel their snapping.
			foreach (tk2dUISnappableScrollableArea wheel in go.GetComponentsInChildren<tk2dUISnappableScrollableArea>(true))
				wheel.scrollBar = null;
			return view;
		}

		static void Shape(View view)
		{
			switch (view)
			{
				case IAPDisclaimer disclaimer:
					BuildAgeGate(Part(disclaimer.transform, "AgeCheck", typeof(AgeCheckCOPPA)).GetComponent<AgeCheckCOPPA>());
					Button(disclaimer, "NextButton", "OnNextButtonClick");
					break;
				case MainMenu menu:
					menu.PlayButton = Button(menu, "PlayButton", "PlayClick");
					menu.LoginButton = Button(menu, "LoginButton", "LogInClicked");
					menu.PlayAsGuestButton = Button(menu, "PlayAsGuestButton", "PlayAsGuestClick");
					// The exit clip carries the car off screen, past x 650 where the menu moves on; no clip plays here,
					// so the car stands where that clip ends.
					menu.NPC = Part(menu.transform, "NPC", typeof(Animator)).GetComponent<Animator>();
					menu.NPC.transform.localPosition = new Vector3(651f, 0f, 0f);
					break;
				case MapScreen map:
					BuildMap(map);
					break;
				case SelectCharacter select:
					BuildSelectCharacter(select);
					break;
				case BuyLivesMenu lives:
					lives.RefillButton = Button(lives, "RefillButton", "Refill");
					lives.LifePoolButton = Button(lives, "LifePoolButton", "ExtendLifePool");
					lives.UnlimitedLivesButton = Part(lives.transform, "UnlimitedLivesButton", typeof(UIAnimator));
					lives.UnlimitedLivesPriceButton = Button(lives.gameObject, Part(lives.UnlimitedLivesButton.transform, "PriceButton", null), "BuyUnlimitedLives");
					lives.AskFriendsButton = Button(lives, "AskFriendsButton", "AskFriendsForLife");
					Button(lives, "OKButton", "OnOKClicked");
					break;
				case SpecialOfferMenu offer:
					offer.NextButton = Button(offer, "NextButton", "OnNextClicked");
					Button(offer, "BuyButton", "OnBuyClicked");
					Button(offer, "CloseButton", "Close");
					break;
				case CoinStore store:
					// One slot per pack of the store's listing, 100 units apart (tap a slot's BuyButton: Buy).
					store.ItemsPanel = Part(store.transform, "ItemsPanel", null);
					for (int i = 0; i < 3; i++)
					{
						StoreItemUI item = Part(store.ItemsPanel.transform, "Pack" + (i + 1), typeof(StoreItemUI)).GetComponent<StoreItemUI>();
						item.transform.localPosition = new Vector3(0f, 100f * i, 0f);
						Button(item.gameObject, Part(item.transform, "BuyButton", null), "Buy");
						store.StoreItemUIs.Add(item);
					}
					Button(store, "CloseButton", "Close");
					break;
				case CoinPackSuggestionPopup suggestion:
					Button(suggestion, "BuyButton", "BuyNow");
					Button(suggestion, "MorePacksButton", "MorePacks");
					Button(suggestion, "CloseButton", "Close");
					break;
				case IAPResultPopup result:
					result.CloseButton = Button(result, "CloseButton", "Close");
					// A failed or undelivered purchase offers to write to support (ContactUs).
					result.FailurePanel = Part(result.transform, "FailurePanel", null);
					result.CouldNotDeliverPanel = Part(result.transform, "CouldNotDeliverPanel", null);
					foreach (GameObject panel in new[] { result.FailurePanel, result.CouldNotDeliverPanel })
						Button(result.gameObject, Part(panel.transform, "ContactButton", null), "ContactUs");
					break;
				case OptionsMenu options:
					options.MusicBtn = Item(options, "MusicButton", "OnMusicToggle");
					options.SoundBtn = Item(options, "SoundButton", "OnSoundToggle");
					options.HowToPlayBtn = Item(options, "HowToPlayButton", "HowToPlayClicked");
					options.AboutBtn = Item(options, "AboutButton", "AboutClicked");
					options.RestoreBtn = Item(options, "RestoreButton", "RestoreClicked");
					options.LogOutBtn = Item(options, "LogOutButton", "LogOutClicked");
					options.LogInBtn = Item(options, "LogInButton", "LogInClicked");
					Button(options, "ColorBlindButton", "OnColorBlindToggle");
					Button(options, "HelpButton", "HelpClicked");
					Button(options, "ToSButton", "ToSClicked");
					Button(options, "PrivacyPolicyButton", "PrivacyPolicyClicked");
					Button(options, "CloseButton", "Close");
					options.HelpshiftNotificationCount = Label(options.transform, "HelpshiftNotificationCount", "");
					break;
				case PauseMenu pause:
					// Not kept for reuse: closed on regaining focus from its quit/restart warning, it is destroyed before
					// that focus transition would show it again.
					pause.Cached = false;
					pause.MusicToggleBtn = Toggle(pause, "MusicToggle", "OnMusicToggle");
					pause.SFXToggleBtn = Toggle(pause, "SoundToggle", "OnSoundToggle");
					pause.ColorBlindToggleBtn = Toggle(pause, "ColorBlindToggle", "OnColorBlindToggle");
					Button(pause, "ResumeButton", "Close");
					Button(pause, "RestartButton", "OnRestartClicked");
					Button(pause, "QuitButton", "OnQuitClicked");
					break;
				case MessageCenterMenu messages:
					messages.EmbeddedMessageButtonPrefab = Resources.Load<GameObject>("Menus/EmbeddedMessageButton");
					messages.LifeReceivedMessageButtonPrefab = Resources.Load<GameObject>("Menus/LifeReceivedMessageButton");
					messages.SwrveInAppMessageButtonPrefab = Resources.Load<GameObject>("Menus/SwrveInAppMessageButton");
					messages.SlushReceivedMessageButtonPrefab = Resources.Load<GameObject>("Menus/SlushReceivedMessageButton");
					messages.ExtraLifeMessageButtonPrefab = Resources.Load<GameObject>("Menus/ExtraLifeMessageButton");
					messages.ExtraAbilityRefillMessageButtonPrefab = Resources.Load<GameObject>("Menus/ExtraAbilityRefillMessageButton");
					messages.ExtraWheelSpinMessageButtonPrefab = Resources.Load<GameObject>("Menus/ExtraWheelSpinMessageButton");
					// A message is tapped (OnClick) to read or claim it (the prefabs outlive a scene load: wired once).
					foreach (GameObject message in new[] { messages.EmbeddedMessageButtonPrefab, messages.LifeReceivedMessageButtonPrefab, messages.SwrveInAppMessageButtonPrefab,
						messages.SlushReceivedMessageButtonPrefab, messages.ExtraLifeMessageButtonPrefab, messages.ExtraAbilityRefillMessageButtonPrefab, messages.ExtraWheelSpinMessageButtonPrefab })
						if (message.GetComponent<tk2dUIItem>() == null)
							Button(message, message, "OnClick");
					Button(messages, "CloseButton", "Close");
					break;
				case StarsMenu stars:
					stars.StarsMenuItemPrefab = Resources.Load<GameObject>("Menus/StarsMenuItem");
					// A row's collider claims its reward when tapped (the row prefab outlives a scene load: wired once).
					StarsMenuItem row = stars.StarsMenuItemPrefab.GetComponent<StarsMenuItem>();
					tk2dUIItem claim = row.Collider.GetComponent<tk2dUIItem>() ?? row.Collider.gameObject.AddComponent<tk2dUIItem>();
					claim.sendMessageTarget = row.gameObject;
					claim.SendMessageOnClickMethodName = "ClaimItem";
					stars.XButtonCollider = Button(stars, "XButton", "Close").GetComponent<BoxCollider>();
					break;
				case FriendsSelectorPopup friends:
					// Built anew at each opening: Init, which waits for the friends, runs once per instance.
					friends.Cached = false;
					friends.FriendButtonPrefab = Resources.Load<GameObject>("Menus/FriendButton");
					// A friend's button is tapped to leave the friend out or take them back (the prefab outlives a scene
					// load: wired once); the select-all toggle, with its check mark, does so for all.
					if (friends.FriendButtonPrefab.GetComponent<tk2dUIItem>() == null)
						Button(friends.FriendButtonPrefab, friends.FriendButtonPrefab, "SetSelected");
					friends.CheckAllCheckmark = Part(Button(friends, "CheckAllButton", "CheckAll").transform, "Checkmark", null);
					friends.NextButton = Button(friends, "NextButton", friends is GiveLivesMenu ? "SendLives" : "AskFriendsForLives");
					Button(friends, "CloseButton", "Close");
					break;
				case ProgressionGatePopup gate:
					gate.PlayNextChallengeButton = Button(gate, "PlayNextChallengeButton", "SlushiousChallenges");
					gate.PlayNextChallengeCollider = gate.PlayNextChallengeButton.GetComponent<BoxCollider>();
					gate.UnlockGateNowButton = Button(gate, "UnlockGateNowButton", "UnlockNow");
					Button(gate, "CloseButton", "Close");
					if (gate is ProgressionGatePopupWithFriends friendsGate)
					{
						friendsGate.AskFriendButton = Button(gate, "AskFriendButton", "AskFriends");
						friendsGate.UnlockGateByFriendsButton = Button(gate, "UnlockGateByFriendsButton", "UnlockGateByFriends");
					}
					break;
				case SlushiousChallengePopup challenge:
					challenge.PlayButton = Button(challenge, "PlayButton", "OnPlayClicked");
					Button(challenge, "CloseButton", "Close");
					break;
				case NewWorldUnlockedPopup unlocked:
					Button(unlocked, "OkButton", "Close");
					break;
				case PlayerProfileConflictPopup conflict:
					conflict.LocalProfileUI = ProfileInfo(Button(conflict, "LocalProfileButton", "OnLocalProfileChoosen"));
					conflict.OnlineProfileUI = ProfileInfo(Button(conflict, "OnlineProfileButton", "OnOnlineProfileChoosen"));
					break;
				case RewardItemPopup reward:
					reward.NextButton = Button(reward, "NextButton", "OnNextClicked");
					reward.Gift = Button(reward, "Gift", "OnGiftClicked");
					reward.GiftOpenCollider = reward.Gift.GetComponent<Collider>();
					reward.GiftIcon = reward.Gift.AddComponent<tk2dSprite>();
					reward.Gift.AddComponent<UIAnimator>();
					break;
				case NewVersion version:
					Button(version, "NextButton", "OnNextButtonClick");
					version.CloseButton = Button(version, "CloseButton", "OnCloseButtonClick");
					break;
				case NotificationConfirmationPopup notifications:
					Button(notifications, "YesButton", "OnPermissionGiven");
					Button(notifications, "NoButton", "OnPermissionDenied");
					Button(notifications, "LaterButton", "OnPermissionPostponed");
					break;
				case RateThisAppPopup rate:
					Button(rate, "YesButton", "OnYesButtonClick");
					Button(rate, "NoButton", "OnNoButtonClick");
					Button(rate, "LaterButton", "OnLaterButtonClick");
					break;
				// The bundle download's popups: their answers, and the text of the two that ask.
				case CDN_Morelevel more:
					more.TextField = Part(more.transform, "TextField", typeof(tk2dTextMesh), typeof(SellariaLocalize)).GetComponent<SellariaLocalize>();
					CdnAnswers(view, "Yes", "No", "Later");
					break;
				case CDN_Success success:
					success.TextField = Part(success.transform, "TextField", typeof(tk2dTextMesh), typeof(SellariaLocalize)).GetComponent<SellariaLocalize>();
					CdnAnswers(view, "Yes", "No", "Later");
					break;
				case CDN_Failed _:
					CdnAnswers(view, "Yes", "No", "Later");
					break;
				case CDN_Downloading _:
					CdnAnswers(view, "Yes", "No");
					break;
				case GenericPopup popup:
					popup.LabelText = Part(popup.transform, "LabelText", typeof(tk2dTextMesh), typeof(AutoTextResizer)).GetComponent<tk2dTextMesh>();
					Button(popup, "OkButton", "OnOkClicked");
					Button(popup, "CancelButton", "OnCancelClicked");
					break;
				// The Level scene's views (LevelScene.cs).
				case LevelQuitWarning warning:
					// One confirm button for both modes (restart or quit a level, a life each).
					Button(warning, "ConfirmButton", "OnLifeRemoveConfirmed");
					Button(warning, "CancelButton", "CloseX");
					break;
				case LevelFailContinue fail:
					// The no-move-left popup (LevelFailQuit) offers no continue and no video.
					if (fail.Name == "LevelFailContinue")
					{
						Button(fail, "ContinueButton", "OnContinueClicked");
						fail.VideoButton = Button(fail, "VideoButton", "OnVideoClicked");
					}
					Button(fail, "QuitButton", "OnQuitClicked");
					break;
				case RechargePowerUpPopup recharge:
					recharge.BuyButtonCollider = Button(recharge, "BuyButton", "RechargeClicked").GetComponent<BoxCollider>();
					Button(recharge, "CloseButton", "Close");
					break;
				case GoalBanner banner:
					Scenes.ShapeGoalBanner(banner);
					break;
				case LevelPassMenu pass:
					Scenes.ShapeLevelPassMenu(pass);
					break;
				case LevelPassSlushiousMenu slushPass:
					Scenes.ShapeLevelPassSlushiousMenu(slushPass);
					break;
			}
		}

		// A button per answer (tap: On<answer>Button).
		static void CdnAnswers(View view, params string[] answers)
		{
			foreach (string answer in answers)
				Button(view, answer + "Button", "On" + answer + "Button");
		}

		static PlayerProfileConflictPopup.PlayerProfileInfoUI ProfileInfo(GameObject button)
		{
			return new PlayerProfileConflictPopup.PlayerProfileInfoUI
			{
				ButtonCollider = button.GetComponent<Collider>(),
				InfoLine = Part(button.transform, "InfoLine", typeof(tk2dTextMesh)).GetComponent<tk2dTextMesh>(),
				Coins = Part(button.transform, "Coins", typeof(tk2dTextMesh)).GetComponent<tk2dTextMesh>(),
				CollectedStars = Part(button.transform, "CollectedStars", typeof(tk2dTextMesh)).GetComponent<tk2dTextMesh>(),
			};
		}

		// The age gate's three wheels (days, months, years), each a snapping scroll area over its entries, one entry
		// 40 units high.
		static void BuildAgeGate(AgeCheckCOPPA gate)
		{
			gate.Days = Wheel(gate.transform, "Days", "Day", Enumerable.Range(1, 31).Select(d => d.ToString()));
			gate.Months = Wheel(gate.transform, "Months", "Month", Enumerable.Range(1, 12).Select(m => SellariaLocalization.Instance.GetValue("AgeMonth" + m.ToString("00"))));
			gate.Years = Wheel(gate.transform, "Years", "Year", Enumerable.Range(1920, DateTime.Today.Year - 1919).Select(y => y.ToString()));
			gate.DayButton = Label(gate.transform, "DayButton", "");
			gate.MonthButton = Label(gate.transform, "MonthButton", "");
			gate.YearButton = Label(gate.transform, "YearButton", "");
		}

		static tk2dUISnappableScrollableArea Wheel(Transform parent, string name, string entryName, IEnumerable<string> entries)
		{
			tk2dUISnappableScrollableArea wheel = Part(parent, name, typeof(tk2dUISnappableScrollableArea)).GetComponent<tk2dUISnappableScrollableArea>();
			tk2dUILayoutContainerSizer content = Part(wheel.transform, "Content", typeof(tk2dUILayoutContainerSizer)).GetComponent<tk2dUILayoutContainerSizer>();
			content.horizontal = false;
			int count = 0;
			foreach (string entry in entries)
			{
				GameObject item = Label(content.transform, entryName, entry, "Entry" + count);
				item.transform.localPosition = new Vector3(0f, -40f * count++, 0f);
				content.AddLayout(item.AddComponent<tk2dUILayout>(), new tk2dUILayoutItem());
			}
			wheel.contentContainer = content.gameObject;
			wheel.VisibleAreaLength = 40f;
			wheel.ContentLength = 40f * count;
			wheel.allowSnapping = true;
			typeof(tk2dUISnappableScrollableArea).GetField("contentLayoutContainer", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(wheel, content);
			return wheel;
		}

		// The map: one level bubble per level of the world map (named Level<N>, tap: OnClick; its collider is on while
		// the level is open), 200 units apart up the map under Offset (the scrolled layer), with the player icon, the
		// clouds and the path template; the top bar, the special offers, the navigation menu.
		static void BuildMap(MapScreen map)
		{
			BuildTopBar(map.gameObject);
			SpecialOffersManager offers = map.gameObject.AddComponent<SpecialOffersManager>();
			offers.SpecialOfferButton = Part(map.transform, "SpecialOfferButton", typeof(SpecialOfferButton)).GetComponent<SpecialOfferButton>();
			offers.SpecialOfferButton.Counter = Label(offers.SpecialOfferButton.transform, "Counter", "");
			offers.SpecialOfferButton.Timer = Part(offers.SpecialOfferButton.transform, "Timer", typeof(tk2dTextMesh));
			Button(offers.SpecialOfferButton.gameObject, offers.SpecialOfferButton.gameObject, "OnClick");
			map.SpecialButtonLayout = Part(map.transform, "SpecialButtons", typeof(tk2dUILayoutContainerSizer)).GetComponent<tk2dUILayoutContainerSizer>();
			map.SpecialButtons = Enum.GetNames(typeof(MapScreen.SpecialButtonsIndex))
				.Select(n => Part(map.SpecialButtonLayout.transform, n, typeof(tk2dUILayout)).GetComponent<tk2dUILayout>()).ToArray();
			// Among them the mini map's button (tap: MiniButtonCLick), the promotion's (shown while the remote config and Swrve
			// have one; tap: OnClick) and the profile conflict's (its pulsing body, and its collider, on while the profile has
			// conflicts; tap: OnClick).
			Button(map.gameObject, map.SpecialButtons[(int)MapScreen.SpecialButtonsIndex.MiniMap].gameObject, "MiniButtonCLick");
			GameObject promotion = map.SpecialButtons[(int)MapScreen.SpecialButtonsIndex.Promotion].gameObject;
			Button(promotion, promotion, "OnClick").AddComponent<ExternalPromotionButton>();
			GameObject conflict = map.SpecialButtons[(int)MapScreen.SpecialButtonsIndex.ProfileConflict].gameObject;
			Button(conflict, conflict, "OnClick").AddComponent<PlayerProfileConflictButton>().Body = Part(conflict.transform, "Body", null);
			map.Offset = Part(map.transform, "Offset", null).transform;
			map.NormalMap = Part(map.Offset, "NormalMap", null);
			map.PlayerIcon = Parallax(map, Part(map.NormalMap.transform, "PlayerIcon", null), 0f).gameObject;
			map.CloudParallax = Parallax(map, Part(map.NormalMap.transform, "Clouds", typeof(MapEndCloud)), 0f);
			// The clouds at the map's end: while the next world waits for its download, their text is a button (tap: DownloadNow).
			map.CloudParallax.GetComponent<MapEndCloud>().TextGroupDownloadLevel = Button(map.gameObject, Label(map.CloudParallax.transform, "DownloadLevel", "", "DownloadLevel"), "DownloadNow");
			map.MapPath = Parallax(map, Part(map.NormalMap.transform, "MapPath", typeof(MapPath)), 0f).GetComponent<MapPath>();
			map.MapPath.MapParallax = map.MapPath.GetComponent<MapParallax>();
			map.MapPath.Transform = map.MapPath.transform;
			map.MapPath.GameObject = map.MapPath.gameObject;
			map.MapPath.gameObject.SetActive(false);
			map.CarNPC = Part(map.transform, "CarNPC", typeof(Animator)).GetComponent<Animator>();
			// The rewarded video (shown while one is to be had), the inbox and the Wheel of Smek.
			map.TheaterButton = Button(map, "TheaterButton", "OnTheaterButtonClick");
			map.MessageCenter = Button(map, "MessageCenter", "OnMessageCenterClick");
			Button(map, "WheelOfSmekButton", "OnWheelOfSmekClick");
			// A friend's icon on the map: its picture is a quad drawn from the avatars' atlas.
			map.FriendIconPrefab = Part(map.transform, "FriendIcon", typeof(FriendIcon)).GetComponent<FriendIcon>();
			map.FriendIconPrefab.Picture = Part(map.FriendIconPrefab.transform, "Picture", typeof(MeshRenderer), typeof(MeshFilter));
			Part(map.CarNPC.transform, "Bubbles", typeof(ParticleSystem), typeof(PlayOnAwake));
			map.RisingStarsFTUEComponent = Part(map.transform, "RisingStarsFTUE", typeof(RisingStarsFTUE)).GetComponent<RisingStarsFTUE>();
			map.RisingStarsFTUEComponent.enabled = false;
			// The stars icon (tap: the stars menu) and, while the rising-stars tutorial is on, its collider over the icon.
			map.RisingStarsFTUEComponent.StarsMenuIcon = Part(map.RisingStarsFTUEComponent.transform, "StarsMenuIcon", typeof(StarsMenuIcon)).GetComponent<StarsMenuIcon>();
			Button(map.RisingStarsFTUEComponent.StarsMenuIcon.gameObject, map.RisingStarsFTUEComponent.StarsMenuIcon.gameObject, "OpenStarsMenu");
			map.RisingStarsFTUEComponent.RisingStarsFTUECollider = Button(map.RisingStarsFTUEComponent.gameObject, Part(map.RisingStarsFTUEComponent.transform, "RisingStarsFTUECollider", null), "RisingStarsClicked").GetComponent<BoxCollider>();
			NavigationMenu navigation = Part(map.transform, "NavigationMenu", typeof(NavigationMenu)).GetComponent<NavigationMenu>();
			navigation.GameData = Resources.Load<GamePlatformServicesData>("GamePlatformServicesData");
			navigation.MenuButton = Button(navigation.gameObject, Part(navigation.transform, "MenuButton", null), "OnMenuButtonClick");
			// The achievements (leaderboard) button first: the menu hides the first one for minors.
			string[] options = { "OnLeaderboardClick", "OnHomeClick", "OnOptionsClick", "OnHowToPlayClick" };
			navigation.ButtonTransforms = options.Select(m => Button(navigation.gameObject, Part(navigation.transform, m.Substring(2, m.Length - 7) + "Button", null), m).transform).ToArray();
			navigation.IconTransforms = navigation.ButtonTransforms.Select(b => Part(b, "Icon", null).transform).ToArray();
			for (int n = 1; n <= sLevelCount; n++)
				map.LevelMapElements.Add(LevelBubble(map, map.NormalMap, "Level" + n, n));
			// The mini map, which the MiniMap button shows instead of the normal map while a mini map event runs, and its
			// heading; a bubble per mini level (named MiniLevel<N>), off until the map gives it its level.
			map.MiniMap = Part(map.Offset, "MiniMap", null);
			map.MiniMapHeading = Part(map.transform, "MiniMapHeading", null);
			for (int n = 1; n <= sMiniLevelCount; n++)
			{
				LevelMapElement element = LevelBubble(map, map.MiniMap, "MiniLevel" + n, n);
				element.miniLevelIcon = Part(element.transform, "MiniLevelIcon", typeof(tk2dSprite)).GetComponent<tk2dSprite>();
				element.gameObject.SetActive(false);
				map.LevelMiniMapElements.Add(element);
			}
			// A gate element (named Gate<N>, tap: its popup) above the last level of each world that has a gate.
			for (int g = 0; g < sGates.Count; g++)
			{
				GameObject go = Part(map.NormalMap.transform, "Gate" + (g + 1), typeof(ProgressionGateMapElement));
				Button(go, go, "ShowProgressionGatePopup");
				Parallax(map, go, 200f * sGates[g] - 100f);
				ProgressionGateMapElement gate = go.GetComponent<ProgressionGateMapElement>();
				gate.PlayerIconTransform = Part(go.transform, "PlayerIconLocation", null).transform;
				// The car that leaves once the gate opens stands beside the gate (which hides as it opens), off until then.
				gate.CarLeaving = Part(map.NormalMap.transform, "CarLeaving" + (g + 1), typeof(CarLeavingEvents));
				gate.CarLeaving.SetActive(false);
				map.Gates.Add(gate);
			}
		}

		// A level's bubble on the map (tap: OnClick), the n-th from the bottom: its icon, number, stars and gift.
		static LevelMapElement LevelBubble(MapScreen map, GameObject parent, string name, int n)
		{
			GameObject go = Part(parent.transform, name, typeof(LevelMapElement));
			Button(go, go, "OnClick");
			Parallax(map, go, 200f * (n - 1));
			LevelMapElement element = go.GetComponent<LevelMapElement>();
			element.LevelIcon = Part(go.transform, "LevelIcon", typeof(tk2dSprite)).GetComponent<tk2dSprite>();
			element.LevelNumberText = Part(go.transform, "LevelNumber", typeof(tk2dTextMesh)).GetComponent<tk2dTextMesh>();
			element.StarRatingObject = StarRating(go.transform, "Stars");
			element.Gift = Part(go.transform, "Gift", typeof(tk2dSprite));
			return element;
		}

		static MapParallax Parallax(MapScreen map, GameObject go, float y)
		{
			MapParallax parallax = go.AddComponent<MapParallax>();
			parallax.Map = map;
			parallax.OriginalLocalPositionY = y;
			go.transform.localPosition = new Vector3(0f, y, 0f);
			return parallax;
		}

		// The character picker: the carousel of the playable characters (NextButton: OnPlayClicked; UnlockButton, with its
		// price: OnUnlockClicked).
		static void BuildSelectCharacter(SelectCharacter select)
		{
			select.NextButton = Button(select, "NextButton", "OnPlayClicked");
			select.UnlockButton = Button(select, "UnlockButton", "OnUnlockClicked");
			select.UnlockButton.SetActive(false);
			select.UnlockButtonPrice = Part(select.UnlockButton.transform, "Price", typeof(tk2dTextMesh)).GetComponent<tk2dTextMesh>();
			select.HighscoreButton = Button(select, "HighscoreButton", "OnHighscoresClicked");
			select.HighscoreButton.AddComponent<TransitionSlideFromSide>();
			select.HighscoreButton.AddComponent<TransitionSlideToSide>();
			select.HighscoreBanner = Part(select.transform, "HighscoreBanner", typeof(TransitionSlideFromTop), typeof(TransitionSlideToTop));
			HighscoreStrip(select.HighscoreBanner);
			select.CharactersScreen = Part(select.transform, "CharactersScreen", typeof(TransitionSlideFromTop), typeof(TransitionSlideToTop));
			select.Carousel = Part(select.CharactersScreen.transform, "Carousel", typeof(Carousel)).GetComponent<Carousel>();
			select.Carousel.ItemContainer = Part(select.Carousel.transform, "Items", null);
			// A drag on the strip's collider (as wide as the screen) moves it; the items sit an icon's width apart, the width
			// the carousel takes for an item (128-pixel portraits).
			BoxCollider drag = Part(select.Carousel.transform, "DragCollider", typeof(BoxCollider)).GetComponent<BoxCollider>();
			drag.size = new Vector3(Screen.width, 300f, 1f);
			select.Carousel.DragCollider = drag;
			select.Characters.AddRange(Character.kAvailableCharacters);
			select.Carousel.Items = select.Characters.Select((id, i) =>
			{
				CharacterCarouselItem item = Part(select.Carousel.ItemContainer.transform, id, typeof(CharacterCarouselItem)).GetComponent<CharacterCarouselItem>();
				item.CharacterId = id;
				item.SpecialMoveId = Character.kAvailableSpecialMoves[i];
				item.Icon = Part(item.transform, "Icon", typeof(tk2dSprite)).GetComponent<tk2dSprite>();
				item.Icon.scale = new Vector3(128f, 128f, 1f);
				item.transform.localPosition = new Vector3(item.Icon.GetBounds().size.x * i, 0f, 0f);
				item.Name = Part(item.transform, "Name", typeof(tk2dTextMesh)).GetComponent<tk2dTextMesh>();
				item.Name.text = id;
				return (CarouselItem)item;
			}).ToArray();
		}

		// A high-score banner's strip of friends' high scores: an entry's avatar is a quad with a renderer and its send-life
		// circle a button (tap: SendLife; the entry prefab outlives a scene load: wired once); the strip's give-to-all
		// button (GiveLifeToAll), its invite (AddFriendsClicked) and the pin with the player's rank (OnPinClick: the strip
		// scrolls to the player).
		internal static void HighscoreStrip(GameObject banner)
		{
			Highscore strip = Part(banner.transform, "Highscore", typeof(Highscore)).GetComponent<Highscore>();
			UILeaderboardEntry entry = strip.LeaderboardEntryPrefab = Resources.Load<UILeaderboardEntry>("Menus/LeaderboardEntry");
			if (entry.GetComponentInChildren<tk2dUIItem>(true) == null)
			{
				entry.Image = Part(entry.transform, "Image", typeof(MeshRenderer), typeof(MeshFilter));
				entry.GiveLifeIcon = Button(entry.gameObject, entry.GiveLifeCircle, "SendLife").AddComponent<tk2dSprite>();
				entry.GiveLifeCollider = entry.GiveLifeCircle.GetComponent<BoxCollider>();
			}
			strip.GiveToAllButton = Button(strip.gameObject, Part(strip.transform, "GiveToAllButton", null), "GiveLifeToAll");
			strip.TransformButtonAddFriend = Button(strip.gameObject, Part(strip.transform, "AddFriendButton", null), "AddFriendsClicked").transform;
			strip.PositionCircle = Button(strip.gameObject, Part(strip.transform, "PositionCircle", null), "OnPinClick");
			strip.SelfPosition = Part(strip.PositionCircle.transform, "SelfPosition", typeof(tk2dTextMesh)).GetComponent<tk2dTextMesh>();
		}

		// A star rating with its three stars.
		internal static StarRatingUI StarRating(Transform parent, string name)
		{
			StarRatingUI rating = Part(parent, name, typeof(StarRatingUI)).GetComponent<StarRatingUI>();
			for (int s = 1; s <= 3; s++)
				rating.Stars.Add(Part(rating.transform, "Star" + s, typeof(StarUI)).GetComponent<StarUI>());
			return rating;
		}

		// A part holding a text mesh child with the given text.
		static GameObject Label(Transform parent, string name, string text, string key = null)
		{
			GameObject go = Part(parent, name, null, key);
			Part(go.transform, "Text", typeof(tk2dTextMesh)).GetComponent<tk2dTextMesh>().text = text;
			return go;
		}

		// A tk2d button on the view that sends method to the view when tapped (tk2dUIItem.SimulateClick).
		internal static GameObject Button(View view, string name, string method)
		{
			return Button(view.gameObject, Part(view.transform, name, null), method);
		}

		static tk2dUIItem Item(View view, string name, string method)
		{
			return Button(view, name, method).GetComponent<tk2dUIItem>();
		}

		// A tk2d toggle on the view: a tap flips it and sends method (with the toggle) to the view.
		static tk2dUIToggleButton Toggle(View view, string name, string method)
		{
			tk2dUIToggleButton toggle = Button(view, name, null).AddComponent<tk2dUIToggleButton>();
			toggle.sendMessageTarget = view.gameObject;
			toggle.SendMessageOnToggleMethodName = method;
			return toggle;
		}

		internal static GameObject Button(GameObject target, GameObject button, string method)
		{
			button.AddComponent<BoxCollider>();
			tk2dUIItem item = button.AddComponent<tk2dUIItem>();
			item.sendMessageTarget = target;
			item.SendMessageOnClickMethodName = method;
			return button;
		}

		internal static GameObject Part(Transform parent, string name, Type component, Type component2 = null)
		{
			return Part(parent, name, component, null, component2);
		}

		// A child object carrying the components: in a scene, a new object; in a prefab under construction, itself a
		// prefab (a Resources placeholder, made once per parent and key). Its other inspector references are filled
		// with its root's.
		static GameObject Part(Transform parent, string name, Type component, string key, Type component2 = null)
		{
			GameObject go = Engine.Roots().Contains(parent.root.gameObject) ? new GameObject(name)
				: Resources.Load<GameObject>("Parts/" + parent.GetInstanceID().ToString(CultureInfo.InvariantCulture) + "/" + (key ?? name) + "/" + name);
			foreach (Type t in new[] { component, component2 })
				if (t != null)
					go.AddComponent(t);
			go.transform.SetParent(parent, false);
			return go;
		}

		// Stands in for a particle system's play-on-awake: it starts when its object becomes active.
		sealed class PlayOnAwake : MonoBehaviour
		{
			void OnEnable()
			{
				GetComponent<ParticleSystem>().Play();
			}
		}

		// Stands in for the car-leaving clip's events: a second in, the first level of the opened world grows in; at the
		// clip's end (two seconds) the rest of the world unlock plays.
		sealed class CarLeavingEvents : MonoBehaviour
		{
			void OnEnable()
			{
				StartCoroutine(Play(GetComponentInParent<MapScreen>()));
			}

			System.Collections.IEnumerator Play(MapScreen map)
			{
				yield return new WaitForSeconds(1f);
				map.RevealNextLevelForWorldUnlockAnimation();
				yield return new WaitForSeconds(1f);
				map.EndWorldUnlockAnimation();
			}
		}
	}
}
