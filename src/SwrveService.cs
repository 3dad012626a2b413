using UnityEngine;

/// <summary>
/// Owns the Swrve SDK of the game: creates it when it wakes, with the in-app message controller and the push
/// listener, then starts A/B testing on its user resources with every data handler of the game.
/// </summary>
public class SwrveService : MonoBehaviour
{
	private static SwrveService sInstance;

	public static SwrveService Instance
	{
		get { return sInstance; }
	}

	public int AppId;
	public string ApiKey;

	public SwrveSDK SDK { get; private set; }

	private void Awake()
	{
		sInstance = this;

		SDK = new SwrveSDK();
		SDK.Init(this, AppId, ApiKey);

		// One controller pauses the game while a message shows, animates it and carries out its buttons.
		SwrveInAppMessageController inAppMessageController = new SwrveInAppMessageController();
		SDK.GlobalMessageListener = inAppMessageController;
		SDK.GlobalCustomButtonListener = inAppMessageController;
		SDK.GlobalMessageAnimator = inAppMessageController;
	}

	/// <summary>
	/// In Start, so that the flow manager and the Database the handlers write into are awake.
	/// </summary>
	private void Start()
	{
		SDK.PushNotificationListener = new SwrvePushNotificationListener();

		ABTestingService abTestingService = FindObjectOfType<ABTestingService>();
		if (abTestingService == null)
		{
			abTestingService = gameObject.AddComponent<ABTestingService>();
		}
		abTestingService.Init(SDK);

		abTestingService.RegisterDataHandler(new MainABTestingDataHandler());
		abTestingService.RegisterDataHandler(new StoreABTestingDataHandler());
		abTestingService.RegisterDataHandler(new RewardablesABTestingDataHandler());
		abTestingService.RegisterDataHandler(new SpecialOfferABTestingDataHandler());
		abTestingService.RegisterDataHandler(new WheelABTestingDataHandler());
		abTestingService.RegisterDataHandler(new VideoAdABTestingDataHandler());
		abTestingService.RegisterDataHandler(new AdABTestingDataHandler());
		abTestingService.RegisterDataHandler(new TipsABTestingDataHandler());
		abTestingService.RegisterDataHandler(new MysteryBoxABTestingDataHandler());
	}
}
