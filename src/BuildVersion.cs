/// <summary>
/// What this build is: a plain build keeps its data in the app, with no obb download, and shares
/// its keychain keys with no other build stream.
/// </summary>
public static class BuildVersion
{
	public static bool useObb = false;

	public static string obbUrl = "";

	public static string GetStreamUniqueKey(string key)
	{
		return key;
	}
}
