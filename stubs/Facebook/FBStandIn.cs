// The Facebook stand-in's local store (Facebook.Unity): the user who signs in, their friends, the users' names and
// pictures, the app requests waiting for them and the app link, as the run names them in the accounts file of the data
// folder (read when the store is first used; without it no one signs in), and the app requests made in the run (a
// request dialog opened without recipients, such as an invite, is kept by its message and closed: no one picked); and
// the Graph answers built from them ("me", "<id>", "me/friends", "me/permissions", "me/apprequests", "?fields=..."
// with name, picture and apprequests, "<request id>" (a bare id, as an app link names it, finds that request for the
// signed-in user), "<request id>?method=delete", POSTs of actions). Ids count from 1000. The store is kept in the data
// folder (facebook.json) from its first use with an accounts file: a request deleted stays deleted, one sent stays
// sent, and the accounts file only seeds it.
// Accounts file (accounts.json), its "facebook" part:
//   {"facebook": {"id": "...", "name": "...", "picture": "url",
//                 "friends": [{"id": "...", "name": "...", "picture": "url"}],
//                 "requests": [{"from": "friend id", "action_type": "send" or "askfor", "object": "object id"}],
//                 "app_link": "url"}}
using System.Collections.Generic;
using System.IO;
using Facebook.MiniJSON;

namespace Facebook.Unity
{
	public class FBStandIn
	{
		public const string AccountsFile = "accounts.json";

		public const string StoreFile = "facebook.json";

		private static FBStandIn sCurrent;

		public readonly Dictionary<string, string> Names = new Dictionary<string, string>();
		public readonly Dictionary<string, string> Pictures = new Dictionary<string, string>();
		public readonly Dictionary<string, List<string>> Friends = new Dictionary<string, List<string>>();
		public readonly List<Dictionary<string, object>> Requests = new List<Dictionary<string, object>>();
		public readonly List<Dictionary<string, object>> Posts = new List<Dictionary<string, object>>();
		public readonly List<string> Dialogs = new List<string>();
		public string Me;
		public string AppLink = string.Empty;
		private long _nextId = 1000;

		public static FBStandIn Current
		{
			get { return sCurrent ?? (sCurrent = Load()); }
		}

		private static FBStandIn Load()
		{
			string kept = Path.Combine(UnityEngine.Application.persistentDataPath, StoreFile);
			if (File.Exists(kept))
			{
				return Restore((Dictionary<string, object>)Json.Deserialize(File.ReadAllText(kept)));
			}
			FBStandIn store = Seed();
			if (store.Me != null)
			{
				store.Save();
			}
			return store;
		}

		// The part of the run's accounts file for one service; null without the file or that part.
		public static Dictionary<string, object> Account(string service)
		{
			string file = Path.Combine(UnityEngine.Application.persistentDataPath, AccountsFile);
			Dictionary<string, object> accounts = File.Exists(file) ? Json.Deserialize(File.ReadAllText(file)) as Dictionary<string, object> : null;
			return accounts != null ? accounts.GetValueOrDefault(service) as Dictionary<string, object> : null;
		}

		private static FBStandIn Seed()
		{
			FBStandIn store = new FBStandIn();
			Dictionary<string, object> me = Account("facebook");
			if (me == null)
			{
				return store;
			}
			store.Me = store.AddUser(me);
			store.AppLink = me.GetValueOrDefault("app_link") as string ?? string.Empty;
			foreach (object friend in me.GetValueOrDefault("friends") as List<object> ?? new List<object>())
			{
				string id = store.AddUser((Dictionary<string, object>)friend);
				store.FriendsOf(store.Me).Add(id);
				store.FriendsOf(id).Add(store.Me);
			}
			foreach (object item in me.GetValueOrDefault("requests") as List<object> ?? new List<object>())
			{
				Dictionary<string, object> request = (Dictionary<string, object>)item;
				store.AddRequest((string)request["from"], store.Me, request.GetValueOrDefault("action_type") as string, request.GetValueOrDefault("object") as string,
					request.GetValueOrDefault("message") as string, null, null);
			}
			return store;
		}

		private static FBStandIn Restore(Dictionary<string, object> kept)
		{
			FBStandIn store = new FBStandIn();
			store.Me = (string)kept["me"];
			store.AppLink = (string)kept["app_link"];
			store._nextId = (long)kept["next_id"];
			foreach (KeyValuePair<string, object> name in (Dictionary<string, object>)kept["names"])
			{
				store.Names[name.Key] = (string)name.Value;
			}
			foreach (KeyValuePair<string, object> picture in (Dictionary<string, object>)kept["pictures"])
			{
				store.Pictures[picture.Key] = (string)picture.Value;
			}
			foreach (KeyValuePair<string, object> friends in (Dictionary<string, object>)kept["friends"])
			{
				store.Friends[friends.Key] = ((List<object>)friends.Value).ConvertAll(f => (string)f);
			}
			store.Requests.AddRange(((List<object>)kept["requests"]).ConvertAll(r => (Dictionary<string, object>)r));
			store.Posts.AddRange(((List<object>)kept["posts"]).ConvertAll(p => (Dictionary<string, object>)p));
			return store;
		}

		private void Save()
		{
			Dictionary<string, object> kept = new Dictionary<string, object>
			{
				{ "me", Me }, { "app_link", AppLink }, { "next_id", _nextId }, { "names", Names }, { "pictures", Pictures }, { "friends", Friends },
				{ "requests", Requests }, { "posts", Posts }
			};
			File.WriteAllText(Path.Combine(UnityEngine.Application.persistentDataPath, StoreFile), Json.Serialize(kept));
		}

		private string AddUser(Dictionary<string, object> user)
		{
			string id = (string)user["id"];
			Names[id] = user.GetValueOrDefault("name") as string ?? id;
			if (user.GetValueOrDefault("picture") is string picture)
			{
				Pictures[id] = picture;
			}
			return id;
		}

		private string AddRequest(string from, string to, string actionType, string objectId, string message, string data, string title)
		{
			string requestId = (_nextId++).ToString();
			Dictionary<string, object> request = new Dictionary<string, object> { { "id", requestId + "_" + to }, { "from", User(from, "id,name") }, { "to", User(to, "id,name") }, { "message", message }, { "data", data }, { "title", title } };
			if (actionType != null)
			{
				request["action_type"] = actionType;
				request["object"] = new Dictionary<string, object> { { "id", objectId } };
			}
			Requests.Add(request);
			return requestId;
		}

		internal FBResult AppRequest(string message, string actionType, string objectId, IEnumerable<string> to, string data, string title)
		{
			if (!FB.IsLoggedIn)
			{
				return FBResult.Fail("An active access token must be used.");
			}
			List<string> recipients = to != null ? new List<string>(to) : new List<string>();
			if (recipients.Count == 0)
			{
				Dialogs.Add(message);
				UnityEngine.Debug.Log("Facebook: request dialog (" + message + ") closed, no one picked");
				return FBResult.Cancel();
			}
			string me = AccessToken.CurrentAccessToken.UserId;
			string requestId = null;
			foreach (string recipient in recipients)
			{
				requestId = AddRequest(me, recipient, actionType, objectId, message, data, title);
			}
			Save();
			UnityEngine.Debug.Log("Facebook: app request (" + (actionType ?? "invite") + " " + objectId + ") from " + me + " to " + string.Join(",", recipients));
			return FBResult.Ok(new Dictionary<string, object> { { "request", requestId }, { "to", string.Join(",", recipients) } });
		}

		internal FBResult Graph(string query, HttpMethod method, IDictionary<string, string> formData)
		{
			if (!FB.IsLoggedIn)
			{
				return FBResult.Fail("An active access token must be used to query information about the current user.");
			}
			string me = AccessToken.CurrentAccessToken.UserId;
			string[] parts = query.Split('?');
			string[] path = parts[0].Trim('/').Split('/');
			string node = path[0] == "me" ? me : path[0];
			string edge = path.Length > 1 ? path[1] : null;
			string fields = Parameter(parts, "fields") ?? "id,name";
			if (method == HttpMethod.DELETE || Parameter(parts, "method") == "delete")
			{
				if (Requests.RemoveAll(r => (string)r["id"] == node) == 0)
				{
					return FBResult.Fail("Unsupported delete request.");
				}
				Save();
				return FBResult.Ok(new Dictionary<string, object> { { "success", true } });
			}
			if (edge == "friends")
			{
				// The friends edge here lists every friend in the store, whatever permissions the
				// token holds. The Graph API lists only friends who also use the app, and only
				// with the user_friends permission.
				return FBResult.Ok(Data(FriendsOf(node).ConvertAll(f => (object)User(f, fields))));
			}
			if (edge == "permissions")
			{
				// Every permission of the token comes back as granted. The Graph API also lists
				// declined permissions, with status declined.
				return FBResult.Ok(Data(AccessToken.CurrentAccessToken.Permissions.ConvertAll(p => (object)new Dictionary<string, object> { { "permission", p }, { "status", "granted" } })));
			}
			if (edge == "apprequests")
			{
				return FBResult.Ok(RequestsTo(node));
			}
			if (edge != null && method == HttpMethod.POST)
			{
				Dictionary<string, object> post = new Dictionary<string, object> { { "id", (_nextId++).ToString() }, { "from", node }, { "action", edge } };
				if (formData != null)
				{
					foreach (KeyValuePair<string, string> item in formData)
					{
						post[item.Key] = item.Value;
					}
				}
				Posts.Add(post);
				Save();
				return FBResult.Ok(new Dictionary<string, object> { { "id", post["id"] } });
			}
			if (edge == null && Names.ContainsKey(node))
			{
				return FBResult.Ok(User(node, fields));
			}
			Dictionary<string, object> found = Requests.Find(r => (string)r["id"] == node || (string)r["id"] == node + "_" + me);
			if (edge == null && found != null)
			{
				return FBResult.Ok(found);
			}
			return FBResult.Fail("Unsupported get request.");
		}

		private List<string> FriendsOf(string id)
		{
			List<string> friends;
			if (!Friends.TryGetValue(id, out friends))
			{
				friends = new List<string>();
				Friends[id] = friends;
			}
			return friends;
		}

		private Dictionary<string, object> User(string id, string fields)
		{
			Dictionary<string, object> user = new Dictionary<string, object> { { "id", id } };
			int depth = 0;
			int start = 0;
			for (int i = 0; i <= fields.Length; i++)
			{
				if (i < fields.Length && fields[i] != ',')
				{
					depth += fields[i] == '(' ? 1 : fields[i] == ')' ? -1 : 0;
					continue;
				}
				if (depth > 0)
				{
					continue;
				}
				string field = fields.Substring(start, i - start).Trim();
				start = i + 1;
				string picture;
				if (field == "name")
				{
					string name;
					user["name"] = Names.TryGetValue(id, out name) ? name : id;
				}
				else if (field.StartsWith("picture") && Pictures.TryGetValue(id, out picture))
				{
					// A user with no picture in the store gets no picture field here. The Graph
					// API instead gives a default silhouette with is_silhouette true.
					user["picture"] = new Dictionary<string, object> { { "data", new Dictionary<string, object> { { "url", picture }, { "is_silhouette", false } } } };
				}
				else if (field.StartsWith("apprequests"))
				{
					user["apprequests"] = RequestsTo(id);
				}
			}
			return user;
		}

		private Dictionary<string, object> RequestsTo(string id)
		{
			return Data(Requests.FindAll(r => (string)((Dictionary<string, object>)r["to"])["id"] == id).ConvertAll(r => (object)r));
		}

		private static Dictionary<string, object> Data(List<object> items)
		{
			return new Dictionary<string, object> { { "data", items } };
		}

		private static string Parameter(string[] parts, string key)
		{
			if (parts.Length < 2)
			{
				return null;
			}
			foreach (string pair in parts[1].Split('&'))
			{
				if (pair.StartsWith(key + "="))
				{
					return pair.Substring(key.Length + 1);
				}
			}
			return null;
		}
	}
}
