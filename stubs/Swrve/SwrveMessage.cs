// Stand-in for the Swrve SDK's in-app message types (Swrve.Messaging): a message with the event that triggers it
// and its buttons, the format shown on screen, buttons, orientation and button action types.
using System.Collections.Generic;

namespace Swrve.Messaging
{
	public enum SwrveOrientation
	{
		Portrait,
		Landscape
	}

	public enum SwrveActionType
	{
		Dismiss,
		Custom
	}

	public class SwrveButton
	{
		public SwrveActionType ActionType;
		public string Action;

		public SwrveButton(SwrveActionType actionType, string action)
		{
			ActionType = actionType;
			Action = action;
		}
	}

	public class SwrveMessage
	{
		public string Trigger;
		public List<SwrveButton> Buttons = new List<SwrveButton>();
		public float BackgroundAlpha = 1;
		public float AnimationScale = 1;

		public SwrveMessage(string trigger)
		{
			Trigger = trigger;
		}
	}

	public class SwrveMessageFormat
	{
		public SwrveMessage Message;
		public SwrveOrientation Orientation;
		public bool Closing;

		public SwrveMessageFormat(SwrveMessage message)
		{
			Message = message;
		}

		public List<SwrveButton> Buttons
		{
			get { return Message.Buttons; }
		}

		public void Init(SwrveOrientation orientation)
		{
			Orientation = orientation;
		}

		public void Dismiss()
		{
			Closing = true;
		}
	}
}
