// The "Level" scene (level play): its root objects with the game's own components, wired as the scene held them.
// Three cameras look at three parts of the world, so that the rays of one never meet the colliders of another: the
// board's (GameCamera, 100 pixels to a unit, its top edge pinned at y -0.48 by GameCamera), the HUD's (x 50) and the
// character's (x 100); the views sit further aside (x 1000). The board's pieces live under LevelObjects (scale 0.01:
// one local unit to a pixel), in the fixed grid's columns (x -465 + 98 c) and rows (y -205 - 98 r). LevelManager is
// the first root, so that it wakes and starts (loading the level) before the HUD that reads the level.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Player
{
	public static partial class Scenes
	{
		const float kPixelsToUnits = 0.01f;

		static void BuildLevel()
		{
			GameObject root = new GameObject("LevelManager");
			LevelManager level = root.AddComponent<LevelManager>();
			level.GameCamera = LevelCamera("GameCamera", new Vector3(-2.2f, -6.16f, -10f));
			level.GameCamera.gameObject.tag = "MainCamera";
			level.GameCamera.gameObject.AddComponent<tk2dCamera>();
			level.GameCamera.gameObject.AddComponent<GameCamera>();
			level.UICamera = LevelCamera("UICamera", new Vector3(50f, 0f, -10f));
			level.CharacterCamera = LevelCamera("CharacterCamera", new Vector3(100f, 0f, -10f));

			GameObject fx = new GameObject("FXHelper");
			FXHelper fxHelper = fx.AddComponent<FXHelper>();
			ParticleSystem effect = Resources.Load<ParticleSystem>("Levels/FX/Effect");
			foreach (string name in EffectNames())
				fxHelper.EffectPrefabs.Add(new FXHelper.Effect { Name = name, Fx = effect });
			// A virus source's effects: the virus effect with its idle and activation parts (VirusSource).
			foreach (string name in new[] { "FX_VirusOnSourceActivated", "FX_VirusSourceGorg" })
				fxHelper.EffectPrefabs.Add(new FXHelper.Effect { Name = name, Fx = Resources.Load<ParticleSystem>("Levels/FX/Virus") });
			BannerManager banners = fx.AddComponent<BannerManager>();
			banners.Banners.Add(new BannerManager.Banner { Id = "ReshuffleBanner", BannerPrefab = Child(fx, "ReshuffleBanner", 50f, 0f) });
			// The tutorials' banners in play tint the HUD's background while shown.
			foreach (string id in new[] { "GenericFTUEBanner", "NarrativeFTUEBanner" })
				banners.Banners.Add(new BannerManager.Banner { Id = id, BannerPrefab = Add<GenericGameplayFTUEBanner>(fx, id, 50f, 0f).gameObject });

			// The tutorials' screen-wide tap catcher (tap: OnClick; the prefab outlives a scene load: wired once).
			GameObject detector = Resources.Load<InputDetector>("InputDetector").gameObject;
			if (detector.GetComponent<tk2dUIItem>() == null)
				MainViews.Button(detector, detector, "OnClick");

			GameHUD hud = BuildHUD(level.UICamera);

			// The views the level opens (its own, and the stores and popups it shares with Main), under a ViewManager of its
			// own (Main's goes with the Main scene).
			GameObject views = new GameObject("LevelViews");
			views.transform.position = new Vector3(1000f, 0f, 0f);
			MainViews.BuildViewManager(views, MainViews.LevelOnly.Concat(new[] { "GetCoinsMenu", "BuyLivesMenu", "IAPResultPopup", "PlayerProfileSwitchPopup" }))
				.Camera = MainViews.NewCamera("ViewCamera", views);

			level.GoalContainer = hud.GoalContainer;
			level.LevelObjectsParent = Child(root, "LevelObjects", 0f, 0f).transform;
			level.LevelObjectsParent.localScale = Vector3.one * kPixelsToUnits;
			level.Vaccum = Child(root, "Vacuum", -2.2f, 0.5f).transform;
			level.FloorMarker = Child(root, "FloorMarker", -2.2f, -8.5f);
			level.Ceiling = Child(root, "Ceiling", -2.2f, -1.56f);
			level.CharacterTransformParent = Add<CharacterAnchor>(root, "CharacterAnchor", 100f, -4f).transform;
			level.CharacterTransformParent.GetComponent<CharacterAnchor>().UnityCamera = level.CharacterCamera;
			level.PowerUpOneUI = hud.Powerups[0].gameObject;
			level.PowerUpTwoUI = hud.Powerups[1].gameObject;
			level.PowerUpThreeUI = hud.Powerups[2].gameObject;
			// Neighbours touch edge to edge (the grid's rows and columns, not its diagonals); chains of 6, 8, 10 and 12
			// leave a lane, a bomb, a rainbow and an omni piece.
			level.ThresholdDistance = 0.1f;
			level.PowersInMatch.Add(new LevelManager.PowerInMatch { BoovCount = 6, Power = Boov.Powers.VerticalLane });
			level.PowersInMatch.Add(new LevelManager.PowerInMatch { BoovCount = 8, Power = Boov.Powers.Bomb });
			level.PowersInMatch.Add(new LevelManager.PowerInMatch { BoovCount = 10, Power = Boov.Powers.Rainbow });
			level.PowersInMatch.Add(new LevelManager.PowerInMatch { BoovCount = 12, Power = Boov.Powers.Omni });
			// The pieces the level code creates by name, and the obstacle packs the selected level (and its tutorial) place.
			foreach (string name in new[] { "Boov", "ScorePop", "Bomb", "MysteryBox", "Switch", "BoovBaby", "Frozen", "Bubble", "FreeMysteryBox", "SmekStick" })
				level.LevelObjectPrefabs.Add(LevelObjectPrefab(name));
			foreach (BaseLevel placed in new[] { GameFlowManager.Instance.SelectedLevel, GameFlowManager.Instance.SelectedLevel.TutorialAttached }.Where(l => l != null))
				foreach (InspectorVar.Resource pack in placed.ObstaclePacks)
					ShapePieces(Resources.Load<GameObject>(pack.Path));

			foreach (string id in Character.kAvailableCharacters)
				CharacterPrefab(id);

			foreach (GameObject go in new[] { root, fx, hud.gameObject, views })
				Placeholders.Fill(go);
		}

		// The goal banner's own goal container (its widgets as the HUD's) and score label; its play button (tap: the level
		// starts) and, under Boosters, the pre-level booster offer: three slots (time or moves, rainbows, power; tap:
		// BuyBoosterOne, Two, Three) with the parts Booster.Awake looks up.
		internal static void ShapeGoalBanner(GoalBanner banner)
		{
			banner.GoalContainer = MainViews.Part(banner.transform, "GoalContainer", typeof(GoalContainer)).GetComponent<GoalContainer>();
			banner.GoalContainer.ScoreLabel = MainViews.Part(banner.GoalContainer.transform, "ScoreLabel", typeof(tk2dTextMesh));
			AddGoalUIPrefabs(banner.GoalContainer);
			MainViews.Button(banner, "PlayButton", "OnClick");
			banner.BoostersRoot = MainViews.Part(banner.transform, "Boosters", null);
			foreach (string buy in new[] { "BuyBoosterOne", "BuyBoosterTwo", "BuyBoosterThree" })
			{
				GameObject slot = MainViews.Button(banner.gameObject, MainViews.Part(banner.BoostersRoot.transform, buy.Substring(3), typeof(tk2dSprite)), buy);
				Transform bottom = MainViews.Part(slot.transform, "BottomPart", null).transform;
				Transform normal = MainViews.Part(bottom, "Normal", null).transform;
				MainViews.Part(normal, "PriceText", typeof(tk2dTextMesh));
				MainViews.Part(normal, "Coin", null);
				MainViews.Part(bottom, "SmallYellowButton", null);
				MainViews.Part(bottom, "Bought", null);
				MainViews.Part(MainViews.Part(slot.transform, "TopPart", null).transform, "QuantityText", typeof(tk2dTextMesh));
				banner.BoosterGO.Add(slot);
			}
			banner.Booster1Collider = banner.BoosterGO[0].GetComponent<BoxCollider>();
			banner.BoosterTwoIcon = banner.BoosterGO[1];
			banner.Booster3Collider = banner.BoosterGO[2].GetComponent<BoxCollider>();
		}

		// The tally, built anew each time it shows (its score counter starts over only in Init): its three stars, its sliding
		// panels (the high-score banner with the friends' strip), the new-score badge, the buttons (next: to the map; retry;
		// highscores; share).
		internal static void ShapeLevelPassMenu(LevelPassMenu menu)
		{
			menu.Cached = false;
			menu.StarRatingObject = MainViews.StarRating(menu.transform, "StarRating");
			menu.TallyScreenContainer = MainViews.Part(menu.transform, "TallyScreen", typeof(TransitionSlideFromTop), typeof(TransitionSlideToTop));
			menu.HighscoreBanner = MainViews.Part(menu.transform, "HighscoreBanner", typeof(TransitionSlideFromTop), typeof(TransitionSlideToTop));
			MainViews.HighscoreStrip(menu.HighscoreBanner);
			menu.HighscoreButton = MainViews.Button(menu.gameObject, MainViews.Part(menu.transform, "HighscoreButton", typeof(TransitionSlideFromSide), typeof(TransitionSlideToSide)), "OnHighscoresClicked");
			menu.NewScoreBadge = MainViews.Part(menu.transform, "NewScoreBadge", typeof(PulseAnimator));
			menu.FacebookShareButtonTransform = MainViews.Button(menu, "ShareButton", "OnShareFacebookClick").transform;
			menu.NextButton = MainViews.Button(menu, "NextButton", "OnNextClicked");
			menu.RetryButton = MainViews.Button(menu, "RetryButton", "OnRetryClicked");
		}

		// The challenge tally: its sliding panel, the mission bar's three slush icons (each with its check mark, lock, ring
		// and effect), and Next (to the map).
		internal static void ShapeLevelPassSlushiousMenu(LevelPassSlushiousMenu menu)
		{
			menu.TallyScreenContainer = MainViews.Part(menu.transform, "TallyScreen", typeof(TransitionSlideFromTop), typeof(TransitionSlideToTop));
			LevelPassSlushiousMenu.SlushIcon[] icons = new[] { "SlushOne", "SlushTwo", "SlushThree" }.Select(name =>
			{
				GameObject slush = MainViews.Part(menu.transform, name, typeof(tk2dSprite));
				return new LevelPassSlushiousMenu.SlushIcon
				{
					Slush = slush.GetComponent<tk2dSprite>(),
					CheckMark = MainViews.Part(slush.transform, "CheckMark", null),
					Locker = MainViews.Part(slush.transform, "Locker", null),
					SmallRound = MainViews.Part(slush.transform, "SmallRound", null).transform,
					VFX = MainViews.Part(slush.transform, "VFX", null),
				};
			}).ToArray();
			menu.SlushOne = icons[0];
			menu.SlushTwo = icons[1];
			menu.SlushThree = icons[2];
			menu.NextButton = MainViews.Button(menu, "NextButton", "OnNextClicked");
		}

		// The goal widgets a goal container picks from, most specific first (a challenge's slush goals: without the fill bar
		// outside the HUD's top).
		static void AddGoalUIPrefabs(GoalContainer container)
		{
			foreach (string name in new[] { "EarnMinimumScoreUI", "MatchGoalUI", "SlushiousGoalUI_NoFillBar", "SlushiousGoalUI", "ClearObstaclesUI" })
				container.GoalUIPrefabsMoreSpecificFirst.Add(Resources.Load<GoalUI>("Levels/HUD/" + name));
		}

		// A character's prefab (Resources/Characters/<id>, components in prefabs.txt): its special move meter fills over 40
		// foomped pieces; a Boov character's mood manager is the one on its own object, tinting the character's own mesh
		// (four materials, the skin fourth, as the debug menu reads it), with a skin material for each mood
		// (BoovMoodManager.BoovMoods order); Oh's gravity ball is animated.
		static void CharacterPrefab(string id)
		{
			GameObject prefab = Resources.Load<GameObject>("Characters/" + id);
			Character character = prefab.GetComponent<Character>();
			character.SpecialMoveBoovCount = 40;
			// Its meter is the HUD's, which the level hands it: none of its own.
			if (character.SpecialMoveMeter != null)
				Object.DestroyImmediate(character.SpecialMoveMeter.gameObject);
			// Its special move button (shown when the meter is full): a tap arms the move.
			if (character.ButtonSpecialMove.GetComponent<tk2dUIItem>() == null)
				MainViews.Button(prefab, character.ButtonSpecialMove, "OnClick");
			// Its head and belly (shown while the meter is not full): a tap pokes it.
			if (character.ButtonIdleHead.GetComponent<tk2dUIItem>() == null)
			{
				MainViews.Button(prefab, character.ButtonIdleHead, "PokeHead");
				MainViews.Button(prefab, character.ButtonIdleBody, "PokeBelly");
			}
			// Smek's aiming arrows are read through the HUD's camera (Smek.ThrowStick): they sit 50 units left of him, where
			// that camera shows what the character's camera shows.
			Smek smek = prefab.GetComponent<Smek>();
			if (smek != null)
				smek.MaskLower.transform.localPosition = smek.MaskUpper.transform.localPosition = new Vector3(-50f, 0f, 0f);
			Oh oh = prefab.GetComponent<Oh>();
			if (oh != null && oh.TileBall.GetComponent<Animator>() == null)
				oh.TileBall.gameObject.AddComponent<Animator>();
			BoovCharacter boov = prefab.GetComponent<BoovCharacter>();
			if (boov != null && boov.MoodManager.gameObject != prefab)
			{
				Object.DestroyImmediate(boov.MoodManager.gameObject);
				boov.MoodManager = prefab.GetComponent<BoovMoodManager>();
				Object.DestroyImmediate(boov.MoodManager.SkinnedMeshRenderer.gameObject);
				boov.MoodManager.SkinnedMeshRenderer = boov.SkinnedMeshRenderer;
				boov.SkinnedMeshRenderer.sharedMaterials = new[] { new Material((Shader)null), new Material((Shader)null), new Material((Shader)null), new Material((Shader)null) };
				boov.MoodManager.SkinMaterialIndex = 3;
				foreach (string mood in System.Enum.GetNames(typeof(BoovMoodManager.BoovMoods)))
					boov.MoodManager.MoodMaterials.Add(new Material((Shader)null) { name = mood });
			}
		}

		static Camera LevelCamera(string name, Vector3 position)
		{
			Camera camera = new GameObject(name).AddComponent<Camera>();
			camera.orthographicSize = 5.68f;
			camera.transform.position = position;
			return camera;
		}

		static GameObject Child(GameObject parent, string name, float x, float y)
		{
			GameObject go = new GameObject(name);
			go.transform.parent = parent.transform;
			go.transform.position = new Vector3(x, y, 0f);
			return go;
		}

		static T Add<T>(GameObject parent, string name, float x, float y) where T : Component
		{
			return Child(parent, name, x, y).AddComponent<T>();
		}

		static tk2dTextMesh Text(GameObject parent, string name, float x, float y)
		{
			return Add<tk2dTextMesh>(parent, name, x, y);
		}

		// The HUD under the UI camera: top bar (score, goals, pause, lives, coins; each eased in and out), the special
		// move meter, the power-ups along the bottom.
		static GameHUD BuildHUD(Camera uiCamera)
		{
			GameObject go = new GameObject("GameHUD");
			go.transform.position = new Vector3(50f, 0f, 0f);
			GameHUD hud = go.AddComponent<GameHUD>();
			go.AddComponent<GameHUDPersp>();
			hud.ScoreMeter = Add<ScoreMeter>(go, "ScoreMeter", 47.5f, 5.2f);
			// The score meter's three stars, filled as the score passes the level's star thresholds.
			hud.ScoreMeter.Stars = new[] { "Sml", "Med", "Lrg" }.Select((size, i) =>
			{
				InGameStarUI star = Add<InGameStarUI>(hud.ScoreMeter.gameObject, "Star" + (i + 1), 47.1f + 0.4f * i, 5.5f);
				star.FilledStarVFXName = "LevelStars_" + size;
				return star;
			}).ToList();
			hud.GoalContainer = Add<GoalContainer>(go, "GoalContainer", 50f, 5.2f);
			hud.GoalContainer.IsMainGoalContainer = true;
			// The goals' background bounces when Pig's move completes them.
			hud.GoalContainer.Background = Add<tk2dSlicedSprite>(hud.GoalContainer.gameObject, "Background", 50f, 5.2f);
			hud.GoalContainer.Background.gameObject.AddComponent<Animation>();
			hud.GoalContainer.ScoreLabel = Text(hud.GoalContainer.gameObject, "ScoreLabel", 50f, 4.8f).gameObject;
			AddGoalUIPrefabs(hud.GoalContainer);
			hud.PauseButton = Button(go, "PauseButton", go, "OnPauseClicked", 52.7f, 5.2f).GetComponent<tk2dUIItem>();
			hud.LifeContainer = Add<NewLivesBox>(go, "LivesBox", 48f, 4.5f);
			hud.LifeContainer.LifeAmount = Text(hud.LifeContainer.gameObject, "LifeAmount", 48f, 4.5f).gameObject;
			hud.LifeContainer.Chrono = Text(hud.LifeContainer.gameObject, "Chrono", 48f, 4.3f).gameObject;
			hud.VirtualCurrencyContainer = Add<VirtualCurrencyBox>(go, "CoinsBox", 52f, 4.5f);
			hud.MoveCounter = Add<MoveCounter>(go, "MoveCounter", 47.5f, 4.8f);
			hud.GameTimer = Add<GameTimer>(go, "GameTimer", 47.5f, 4.8f);
			foreach (Component part in new Component[] { hud.ScoreMeter, hud.GoalContainer, hud.PauseButton, hud.LifeContainer, hud.VirtualCurrencyContainer })
				part.gameObject.AddComponent<EaseInEaseOutAnimator>();
			hud.Background = Child(go, "Background", 50f, 0f);
			hud.Background.AddComponent<MeshRenderer>().sharedMaterial.mainTexture = new Texture2D(1, 1) { name = "Background" };
			hud.SpecialMoveMeter = Add<SpecialMoveMeter>(go, "SpecialMoveMeter", 53f, -4f);
			// In the meter's place, the special move's refill offer (a poke on the character shows it, another hides it): its
			// price and its buy button (tap: OnBuyClicked).
			hud.CharacterMoveBuyPrompt = Add<CharacterMoveBuyPrompt>(go, "CharacterMoveBuyPrompt", 53f, -4f);
			hud.CharacterMoveBuyPrompt.Animator = hud.CharacterMoveBuyPrompt.gameObject.AddComponent<EaseInEaseOutAnimator>();
			hud.CharacterMoveBuyPrompt.Animator.AlwaysStay = true;
			hud.CharacterMoveBuyPrompt.PriceText = Text(hud.CharacterMoveBuyPrompt.gameObject, "PriceText", 53f, -4f);
			Button(hud.CharacterMoveBuyPrompt.gameObject, "BuyButton", hud.CharacterMoveBuyPrompt.gameObject, "OnBuyClicked", 53f, -4.3f);
			hud.PowerupsContainer = Child(go, "Powerups", 50f, -5f);
			hud.PowerupsAnimator = hud.PowerupsContainer.AddComponent<EaseInEaseOutAnimator>();
			hud.Powerups = new PowerUp[]
			{
				Add<Rainbowfy>(hud.PowerupsContainer, "Rainbowfy", 48f, -5f),
				Add<CrossClear>(hud.PowerupsContainer, "CrossClear", 50f, -5f),
				Add<MagneticPowerup>(hud.PowerupsContainer, "MagneticPowerup", 52f, -5f),
			};
			foreach (PowerUp powerUp in hud.Powerups)
				MainViews.Button(powerUp.gameObject, powerUp.gameObject, "OnClick");
			GameObject cancel = Add<CancelSpecialMoveButton>(go, "CancelSpecialMoveButton", 53f, -3f).gameObject;
			MainViews.Button(cancel, cancel, "OnClick");
			// The messages of an activated power-up or special move show while it is on.
			foreach (tk2dTextMesh message in new[] { hud.PowerupText = Text(go, "PowerupText", 50f, -3.5f), hud.PowerMoveText = Text(go, "PowerMoveText", 50f, -3.5f) })
				message.gameObject.SetActive(false);
			hud.AnchorTopLeft = Add<tk2dCameraAnchor>(go, "AnchorTopLeft", 0f, 0f);
			hud.AnchorTopRight = Add<tk2dCameraAnchor>(go, "AnchorTopRight", 0f, 0f);
			hud.AnchorTopLeft.AnchorCamera = hud.AnchorTopRight.AnchorCamera = uiCamera;
			hud.AnchorTopRight.AnchorPoint = TextAnchor.UpperRight;
			hud.GoalContainerAnchorPointLeft = Child(hud.AnchorTopLeft.gameObject, "GoalsLeft", 48.5f, 5.2f);
			hud.GoalContainerAnchorPointRight = Child(hud.AnchorTopRight.gameObject, "GoalsRight", 51.5f, 5.2f);
			return hud;
		}

		// A board piece's prefab (Resources/Levels/Objects/<name>, components in prefabs.txt).
		static GameObject LevelObjectPrefab(string name)
		{
			GameObject prefab = Resources.Load<GameObject>("Levels/Objects/" + name);
			ShapePieces(prefab);
			return prefab;
		}

		// What the pieces of a prefab (a board piece, or an obstacle pack's children) carried in their children: the sprites a
		// piece draws, a bomb's counter text, and the damage table (unless prefabs.txt names one).
		static void ShapePieces(GameObject prefab)
		{
			foreach (Boov boov in prefab.GetComponentsInChildren<Boov>(true).Where(b => b.Sprite.GetComponent<tk2dSprite>() == null))
			{
				foreach (GameObject sprite in new[] { boov.Sprite, boov.PowerSpriteObject, boov.ItemSpriteObject, boov.RainbowBoovObject })
					sprite.AddComponent<tk2dSprite>();
				boov.GetComponent<CircleCollider2D>().radius = 49f;
				if (boov is Bomb bomb)
					bomb.Counter.AddComponent<tk2dTextMesh>();
			}
			foreach (Damageable damageable in prefab.GetComponentsInChildren<Damageable>(true).Where(d => d.DamageTable == null))
				damageable.DamageTable = Resources.Load<DamageTable>("Levels/DamageTable");
		}

		static IEnumerable<string> EffectNames()
		{
			foreach (string name in ("Foomp Coin Bomb BoovTile_SpecialCreation BoovPower_White BoovRainbow RainbowSplatter BoovLineExplode_Rainbow " +
				"BabyBoovRelease FX_ClusterPop GorgMove_Boov FrozenHit FrozenDeath ColorSwitchTile CounterExtraMoves CounterExtraTime PowerUpBar " +
				"LevelStars_Sml LevelStars_Med LevelStars_Lrg FX_Level_NewHighScore FX_CoinUI MysteryBoxLoop GiftOpening FX_VirusOnBoov FX_GorgHit_Green " +
				"GorgDefeated FX_GorgHP_GreenOrbs FX_GorgAbsorption01 FX_GorgAbsorption02 FX_GorgAbsorption03 FX_GorgAbsorption04 " +
				"FX_GorgAbsorptionFinalState FX_LineDestroyer FX_LineDestroyerDisparition FX_ObjectAppearInBubble FX_PigWavesUI " +
				"FX_ScoreFeedback_PigAbility CharacterReveal LockReveal").Split(' '))
				yield return name;
			// A piece's colour change (Tip's move, an unfoompable piece).
			foreach (string color in new[] { "Purple", "Red", "Green", "Yellow", "Blue", "Orange", "Pink" })
				yield return "FX_TipTile_" + color;
			foreach (string color in new[] { "Purple", "Red", "Green", "Yellow", "Blue", "Orange", "Pink", "Rainbow", "White" })
			{
				yield return "BoovPower_" + color;
				yield return "BoovExplode_" + color;
			}
			foreach (string size in new[] { "Large", "Medium", "Small", "Normal" })
				yield return "BoovDots_" + size;
		}
	}
}
