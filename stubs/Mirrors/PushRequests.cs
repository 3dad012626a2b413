// Stands in for the studio's backend client (Mirrors): push subscriptions and pushes, recorded in the local store
// (MirrorsServer): subscribers.json holds each subscriber and its events, pushes.json what each player was sent.
using System.Collections.Generic;

public class RegisterSubscriberRequest : MirrorsRequest<RegisterSubscriberRequest>
{
	private MirrorsPlayer.Subscriber _subscriber;

	public MirrorsPlayer.Subscriber ResponseSubscriber;

	public void SetupRequest(MirrorsPlayer.Subscriber subscriber)
	{
		_subscriber = subscriber;
	}

	protected override RequestResult Run(MirrorsPlayer.Player player)
	{
		Store(_subscriber);
		ResponseSubscriber = _subscriber;
		return RequestResult.Succeeded;
	}

	internal static void Store(MirrorsPlayer.Subscriber subscriber)
	{
		Dictionary<string, object> record = MirrorsServer.Entry(MirrorsServer.Load("subscribers"), subscriber.Id);
		record["Lang"] = subscriber.Lang;
		record["Proto"] = subscriber.Proto;
		record["Token"] = subscriber.Token;
		MirrorsServer.Save("subscribers");
	}
}

public class UpdateSubscriberRequest : MirrorsRequest<UpdateSubscriberRequest>
{
	private MirrorsPlayer.Subscriber _subscriber;

	public void SetupRequest(MirrorsPlayer.Subscriber subscriber)
	{
		_subscriber = subscriber;
	}

	protected override RequestResult Run(MirrorsPlayer.Player player)
	{
		if (_subscriber == null || !MirrorsServer.Load("subscribers").ContainsKey(_subscriber.Id))
		{
			return Fail(RequestErrorCode.NotFound);
		}
		RegisterSubscriberRequest.Store(_subscriber);
		return RequestResult.Succeeded;
	}
}

public class SubscribeToEventRequest : MirrorsRequest<SubscribeToEventRequest>
{
	private MirrorsPlayer.Subscriber _subscriber;

	private string _eventName;

	public void SetupRequest(MirrorsPlayer.Subscriber subscriber, string eventName, bool ignoreMessage)
	{
		_subscriber = subscriber;
		_eventName = eventName;
	}

	protected override RequestResult Run(MirrorsPlayer.Player player)
	{
		object record;
		if (_subscriber == null || !MirrorsServer.Load("subscribers").TryGetValue(_subscriber.Id, out record))
		{
			return Fail(RequestErrorCode.NotFound);
		}
		List<object> events = MirrorsServer.List((Dictionary<string, object>)record, "Events");
		if (!events.Contains(_eventName))
		{
			events.Add(_eventName);
		}
		MirrorsServer.Save("subscribers");
		return RequestResult.Succeeded;
	}
}

public class PushEventRequest : MirrorsRequest<PushEventRequest>
{
	private string _eventName;

	private MirrorsPlayer.PushdPayload _payload;

	public void SetupRequest(string eventName, MirrorsPlayer.PushdPayload payload)
	{
		_eventName = eventName;
		_payload = payload;
	}

	protected override RequestResult Run(MirrorsPlayer.Player player)
	{
		foreach (KeyValuePair<string, object> subscriber in MirrorsServer.Load("subscribers"))
		{
			if (MirrorsServer.List((Dictionary<string, object>)subscriber.Value, "Events").Contains(_eventName))
			{
				MirrorsServer.Send(player.Id, subscriber.Key, _eventName, _payload);
			}
		}
		MirrorsServer.Save("pushes");
		return RequestResult.Succeeded;
	}
}

public class PushDirectNotifRequest : MirrorsRequest<PushDirectNotifRequest>
{
	private MirrorsPlayer.PushDirectNotification _notification;

	public void SetupRequest(MirrorsPlayer.PushDirectNotification notification)
	{
		_notification = notification;
	}

	protected override RequestResult Run(MirrorsPlayer.Player player)
	{
		foreach (string id in _notification.FriendsList)
		{
			MirrorsServer.Send(player.Id, id, null, _notification.Payload);
		}
		MirrorsServer.Save("pushes");
		return RequestResult.Succeeded;
	}
}
