/*
 * A triggered-message listener that ignores every triggered message. DismissCurrentMessage removes
 * it by clearing the SDK's listener.
 */
using Swrve.Messaging;

public class SwrveInAppMessageDismissCanceller: ISwrveTriggeredMessageListener 
{
	#region ISwrveTriggeredMessageListener implementation

    public void OnMessageTriggered(SwrveMessage message) {}

	#endregion
    
	public void DismissCurrentMessage() {
		SwrveService.Instance.SDK.TriggeredMessageListener = null;
	}

}
