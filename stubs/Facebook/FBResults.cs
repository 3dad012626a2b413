// Stand-in for the Facebook SDK's result types and delegates (Facebook.Unity): IResult and the login, graph,
// app-request and app-link results (JSON text in RawResult, Error set on failure),
// FacebookDelegate, InitDelegate, HideUnityDelegate, HttpMethod, OGActionType.
using System.Collections.Generic;
using Facebook.MiniJSON;

namespace Facebook.Unity
{
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public delegate void InitDelegate();

	public delegate void HideUnityDelegate(bool isUnityShown);

	public enum HttpMethod
	{
		GET,
		POST,
		DELETE
	}

	public enum OGActionType
	{
		SEND,
		ASKFOR
	}

	public interface IResult
	{
		string Error { get; }
		string RawResult { get; }
		bool Cancelled { get; }
	}

	public interface IGraphResult : IResult
	{
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public interface IAppRequestResult : IResult
	{
	}

	public interface IAppLinkResult : IResult
	{
		string Url { get; }
	}

	internal class FBResult : IGraphResult, ILoginResult, IAppRequestResult, IAppLinkResult
	{
		public string Error { get; set; }
		public string RawResult { get; set; }
		public bool Cancelled { get; set; }
		public AccessToken AccessToken { get; set; }
		public string Url { get; set; }

		public static FBResult Ok(object answer)
		{
			return new FBResult { RawResult = Json.Serialize(answer) };
		}

		public static FBResult Fail(string message)
		{
			Dictionary<string, object> error = new Dictionary<string, object> { { "message", message }, { "type", "OAuthException" } };
			return new FBResult { Error = message, RawResult = Json.Serialize(new Dictionary<string, object> { { "error", error } }) };
		}

		public static FBResult Cancel()
		{
			return new FBResult { Cancelled = true, RawResult = "{\"cancelled\":true}" };
		}
	}
}
