// The Facebook stand-in's local store (Facebook.Unity): users and their friends (set by the start or a test) and the
// app requests made in the run, and the Graph answers built from them ("me", "<id>", "me/friends", "me/permissions",
// "me/apprequests", "?fields=..." with apprequests, "<request id>?method=delete", POSTs of actions).
using System.Collections.Generic;

namespace Facebook.Unity
{
	public static class FBStandIn
	{
		public static readonly Dictionary<string, string> Names = new Dictionary<string, string>();
		public static readonly Dictionary<string, List<string>> Friends = new Dictionary<string, List<string>>();
		public static readonly List<Dictionary<string, object>> Requests = new List<Dictionary<string, object>>();
		public static readonly List<Dictionary<string, object>> Posts = new List<Dictionary<string, object>>();

		private static long sNextId = 1000;

		public static void AddUser(string id, string name, params string[] friendIds)
		{
			if (!Names.ContainsKey(id) || name != null)
			{
				Names[id] = name ?? id;
			}
			foreach (string friend in friendIds)
			{
				AddUser(friend, null);
				FriendsOf(id).Add(friend);
				FriendsOf(friend).Add(id);
			}
		}

		internal static FBResult AppRequest(string message, string actionType, string objectId, IEnumerable<string> to, string data, string title)
		{
			if (!FB.IsLoggedIn)
			{
				return FBResult.Fail("An active access token must be used.");
			}
			List<string> recipients = to != null ? new List<string>(to) : new List<string>();
			if (recipients.Count == 0)
			{
				return FBResult.Cancel();
			}
			string me = AccessToken.CurrentAccessToken.UserId;
			string requestId = (sNextId++).ToString();
			foreach (string recipient in recipients)
			{
				Dictionary<string, object> request = new Dictionary<string, object> { { "id", requestId + "_" + recipient }, { "from", User(me, "id,name") }, { "to", User(recipient, "id,name") }, { "message", message }, { "data", data }, { "title", title } };
				if (actionType != null)
				{
					request["action_type"] = actionType;
					request["object"] = new Dictionary<string, object> { { "id", objectId } };
				}
				Requests.Add(request);
			}
			return FBResult.Ok(new Dictionary<string, object> { { "request", requestId }, { "to", string.Join(",", recipients) } });
		}

		internal static FBResult Graph(string query, HttpMethod method, IDictionary<string, string> formData)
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
				return FBResult.Ok(new Dictionary<string, object> { { "success", true } });
			}
			if (edge == "friends")
			{
				return FBResult.Ok(Data(FriendsOf(node).ConvertAll(f => (object)User(f, fields))));
			}
			if (edge == "permissions")
			{
				return FBResult.Ok(Data(AccessToken.CurrentAccessToken.Permissions.ConvertAll(p => (object)new Dictionary<string, object> { { "permission", p }, { "status", "granted" } })));
			}
			if (edge == "apprequests")
			{
				return FBResult.Ok(RequestsTo(node));
			}
			if (edge != null && method == HttpMethod.POST)
			{
				Dictionary<string, object> post = new Dictionary<string, object> { { "id", (sNextId++).ToString() }, { "from", node }, { "action", edge } };
				if (formData != null)
				{
					foreach (KeyValuePair<string, string> item in formData)
					{
						post[item.Key] = item.Value;
					}
				}
				Posts.Add(post);
				return FBResult.Ok(new Dictionary<string, object> { { "id", post["id"] } });
			}
			if (edge == null && Names.ContainsKey(node))
			{
				return FBResult.Ok(User(node, fields));
			}
			Dictionary<string, object> found = Requests.Find(r => (string)r["id"] == node);
			if (edge == null && found != null)
			{
				return FBResult.Ok(found);
			}
			return FBResult.Fail("Unsupported get request.");
		}

		private static List<string> FriendsOf(string id)
		{
			List<string> friends;
			if (!Friends.TryGetValue(id, out friends))
			{
				friends = new List<string>();
				Friends[id] = friends;
			}
			return friends;
		}

		private static Dictionary<string, object> User(string id, string fields)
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
				if (field == "name")
				{
					string name;
					user["name"] = Names.TryGetValue(id, out name) ? name : id;
				}
				else if (field.StartsWith("apprequests"))
				{
					user["apprequests"] = RequestsTo(id);
				}
			}
			return user;
		}

		private static Dictionary<string, object> RequestsTo(string id)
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
