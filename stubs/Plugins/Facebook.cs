// Stand-in for the Facebook SDK for Unity (6.x): a sign-in service where nobody is logged in.
using System.Collections.Generic;

namespace Facebook
{
	public enum HttpMethod
	{
		GET,
	}
}

public delegate void InitDelegate();

public delegate void FacebookDelegate(FBResult result);

public class FBResult
{
	public FBResult(string text, string error)
	{
		Text = text;
		Error = error;
	}

	public string Text { get; private set; }

	public string Error { get; private set; }
}

public static class FB
{
	const string NotLoggedIn = "not logged in";

	/// <summary>
	/// IsLoggedIn is always false in this stub, so no caller reaches a signed-in path; the Facebook
	/// SDK reports true after a successful login.
	/// </summary>
	public static bool IsLoggedIn
	{
		get { return false; }
	}

	public static string UserId
	{
		get { return ""; }
	}

	public static string AccessToken
	{
		get { return ""; }
	}

	public static void Init(InitDelegate onInitComplete)
	{
		if (onInitComplete != null)
		{
			onInitComplete();
		}
	}

	/// <summary>
	/// Nobody can sign in: the callback hears that the login was cancelled.
	/// </summary>
	public static void Login(string scope = "", FacebookDelegate callback = null)
	{
		Answer(callback, "login cancelled");
	}

	public static void Logout()
	{
	}

	public static void Feed(string linkCaption = "", string link = "", string linkName = "", string caption = "", string description = "",
		string picture = "", string mediaSource = "", string actionName = "", string actionLink = "", string reference = "",
		Dictionary<string, string[]> properties = null, FacebookDelegate callback = null)
	{
		Answer(callback, NotLoggedIn);
	}

	public static void API(string query, Facebook.HttpMethod method, FacebookDelegate callback = null, Dictionary<string, string> formData = null)
	{
		Answer(callback, NotLoggedIn);
	}

	static void Answer(FacebookDelegate callback, string error)
	{
		if (callback != null)
		{
			callback(new FBResult("", error));
		}
	}
}
