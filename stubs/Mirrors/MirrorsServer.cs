// Stands in for the studio's backend server (Mirrors), kept on this machine: its data are JSON files under
// Application.persistentDataPath/Mirrors (players.json: names, friends and saved states; scores.json: leaderboards;
// subscribers.json; pushes.json: the notifications each player was sent); its settings are the data folder's
// MirrorsServer.json when the run gives one, else Resources/MirrorsServer.json.
using System.Collections.Generic;
using System.IO;
using SellariaMiniJSON;
using UnityEngine;

public static class MirrorsServer
{
	public const string SettingsFile = "MirrorsServer.json";

	private static string sFolder;

	private static Dictionary<string, Dictionary<string, object>> sFiles = new Dictionary<string, Dictionary<string, object>>();

	internal static Dictionary<string, object> Settings
	{
		get
		{
			string file = Path.Combine(Application.persistentDataPath, SettingsFile);
			TextAsset asset = Resources.Load<TextAsset>("MirrorsServer");
			string text = File.Exists(file) ? File.ReadAllText(file) : asset != null ? asset.text : null;
			return (text != null ? Json.Deserialize(text) as Dictionary<string, object> : null) ?? new Dictionary<string, object>();
		}
	}

	internal static Dictionary<string, object> Load(string name)
	{
		string folder = Path.Combine(Application.persistentDataPath, "Mirrors");
		if (folder != sFolder)
		{
			sFolder = folder;
			sFiles.Clear();
		}
		Dictionary<string, object> data;
		if (!sFiles.TryGetValue(name, out data))
		{
			string path = Path.Combine(folder, name + ".json");
			data = (File.Exists(path) ? Json.Deserialize(File.ReadAllText(path)) as Dictionary<string, object> : null) ?? new Dictionary<string, object>();
			sFiles[name] = data;
		}
		return data;
	}

	internal static void Save(string name)
	{
		Directory.CreateDirectory(sFolder);
		File.WriteAllText(Path.Combine(sFolder, name + ".json"), Json.Serialize(sFiles[name]));
	}

	internal static Dictionary<string, object> Entry(Dictionary<string, object> parent, string key)
	{
		object entry;
		if (!parent.TryGetValue(key, out entry) || !(entry is Dictionary<string, object>))
		{
			parent[key] = entry = new Dictionary<string, object>();
		}
		return (Dictionary<string, object>)entry;
	}

	internal static List<object> List(Dictionary<string, object> parent, string key)
	{
		object list;
		if (!parent.TryGetValue(key, out list) || !(list is List<object>))
		{
			parent[key] = list = new List<object>();
		}
		return (List<object>)list;
	}

	internal static MirrorsPlayer.Player Login(string id, Dictionary<string, object> me, Dictionary<string, object> friends)
	{
		Dictionary<string, object> players = Load("players");
		Dictionary<string, object> record = Entry(players, id);
		record["Name"] = me.GetValueOrDefault("name");
		record["AvatarImageUrl"] = ((me.GetValueOrDefault("picture") as Dictionary<string, object>)?.GetValueOrDefault("data") as Dictionary<string, object>)?.GetValueOrDefault("url");
		foreach (object friend in friends.GetValueOrDefault("data") as List<object> ?? new List<object>())
		{
			string friendId = (friend as Dictionary<string, object>)?.GetValueOrDefault("id") as string;
			if (friendId != null && friendId != id && players.ContainsKey(friendId))
			{
				AddFriend(record, friendId);
				AddFriend(Entry(players, friendId), id);
			}
		}
		Save("players");
		return GetPlayer(id);
	}

	private static void AddFriend(Dictionary<string, object> record, string friendId)
	{
		List<object> friends = List(record, "Friends");
		if (!friends.Contains(friendId))
		{
			friends.Add(friendId);
		}
	}

	internal static T GetPlayer<T>(string id) where T : MirrorsPlayer.Player, new()
	{
		object record;
		if (!Load("players").TryGetValue(id, out record))
		{
			return null;
		}
		Dictionary<string, object> fields = (Dictionary<string, object>)record;
		return new T { Id = id, Name = fields.GetValueOrDefault("Name") as string, AvatarImageUrl = fields.GetValueOrDefault("AvatarImageUrl") as string, IsOnlinePlayer = true };
	}

	internal static MirrorsPlayer.Player GetPlayer(string id)
	{
		return GetPlayer<MirrorsPlayer.Player>(id);
	}

	internal static Dictionary<string, object> States(string playerId)
	{
		return Entry(Entry(Load("players"), playerId), "States");
	}

	internal static MirrorsPlayer.State ToState(string key, object stored)
	{
		Dictionary<string, object> fields = stored as Dictionary<string, object>;
		if (fields == null)
		{
			return null;
		}
		return new MirrorsPlayer.State { Key = key, Data = Copy(fields.GetValueOrDefault("Data")) as Dictionary<string, object> ?? new Dictionary<string, object>(), SchemaVersion = fields.GetValueOrDefault("SchemaVersion") as string, Version = (int)(long)(fields.GetValueOrDefault("Version") ?? 0L) };
	}

	internal static object Copy(object data)
	{
		return Json.Deserialize(Json.Serialize(data));
	}

	internal static void Send(string from, string to, string eventName, MirrorsPlayer.PushdPayload payload)
	{
		List(Load("pushes"), to).Add(new Dictionary<string, object>
		{
			{ "From", from },
			{ "Event", eventName },
			{ "NotificationId", payload.NotificationId },
			{ "SummaryMode", payload.SummaryMode },
			{ "Msg", payload.Msg },
			{ "Title", payload.Title },
			{ "Args", payload.Args }
		});
	}
}
