// The "WheelOfSmek" scene: the wheel (WheelOfSmekManager: eight reward slots on a circle of dots around the centre,
// the play button sending StartSpin) and its HUD (WheelHUD: lives, coins, exit and respin buttons), in pixels under
// one camera; a ViewManager for the coin store that a respin without coins opens.
using UnityEngine;

namespace Player
{
	public static partial class Scenes
	{
		const int kWheelSlots = 8;
		const int kWheelDotsPerSlot = 3;

		static void BuildWheelOfSmek()
		{
			GameObject root = new GameObject("WheelOfSmekManager");
			WheelOfSmekManager wheel = root.AddComponent<WheelOfSmekManager>();
			wheel.UICamera = MainViews.NewCamera("UICamera", root);
			wheel.Center = Child(root, "Center", 0f, 0f).transform;
			// The spin slows by 8 slots a second each second: about two and a half seconds from the play button.
			wheel.Friction = 8f;
			for (int i = 0; i < kWheelSlots; i++)
				wheel.Slots.Add(Add<WheelOfSmekRewardSlot>(root, "Slot" + i, 0f, 200f));
			foreach (WheelOfSmekRewardSlot slot in wheel.Slots)
				slot.ContentAnimator = slot.gameObject.AddComponent<EaseInEaseOutAnimator>();
			wheel.DotsParent = Child(root, "Dots", 0f, 0f);
			for (int i = 0; i < kWheelSlots * kWheelDotsPerSlot; i++)
				Add<tk2dSprite>(wheel.DotsParent, "Dot" + i, 0f, 250f);
			wheel.MainSlotPlayButton = Button(root, "PlayButton", root, "StartSpin");
			wheel.MainSlotPlayButton.AddComponent<tk2dSprite>();
			wheel.MainSlotBorder = Child(root, "MainSlotBorder", 0f, 0f);
			wheel.MainSlotBorder.AddComponent<MeshRenderer>();

			GameObject hudRoot = new GameObject("WheelHUD");
			WheelHUD hud = hudRoot.AddComponent<WheelHUD>();
			hud.LifeContainer = Add<NewLivesBox>(hudRoot, "LivesBox", -200f, 500f);
			hud.LifeContainer.LifeAmount = Text(hud.LifeContainer.gameObject, "LifeAmount", -200f, 500f).gameObject;
			hud.LifeContainer.Chrono = Text(hud.LifeContainer.gameObject, "Chrono", -200f, 470f).gameObject;
			hud.VirtualCurrencyContainer = Add<VirtualCurrencyBox>(hudRoot, "CoinsBox", 200f, 500f);
			foreach (Component box in new Component[] { hud.LifeContainer, hud.VirtualCurrencyContainer })
				box.gameObject.AddComponent<EaseInEaseOutAnimator>();
			hud.ExitButton = Button(hudRoot, "ExitButton", hudRoot, "OnExitClicked", -250f, -500f);
			hud.RespinButton = Button(hudRoot, "RespinButton", hudRoot, "OnRespinClicked", 250f, -500f);

			GameObject views = new GameObject("WheelViews");
			views.transform.position = new Vector3(1000f, 0f, 0f);
			MainViews.BuildViewManager(views, new[] { "GetCoinsMenu" }).Camera = MainViews.NewCamera("ViewCamera", views);

			foreach (GameObject go in new[] { root, hudRoot, views })
				Placeholders.Fill(go);
		}

		// A tk2d button (collider and tk2dUIItem) that sends method to target when tapped.
		static GameObject Button(GameObject parent, string name, GameObject target, string method, float x = 0f, float y = 0f)
		{
			return MainViews.Button(target, Child(parent, name, x, y), method);
		}
	}
}
