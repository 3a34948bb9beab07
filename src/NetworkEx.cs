/*
 * Treats a successful DNS lookup of one fixed host as network availability.
 */
using System.Net;

public static class NetworkEx
{
	public static bool available
	{
		get
		{
			try
			{
				Dns.GetHostEntry("www.google.com");
			}
			catch
			{
				return false;
			}
			return true;
		}
	}
}
