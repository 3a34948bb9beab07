// Stand-ins for the namespaces of the Tapjoy plug-in, SimpleJSON and Stan's Assets Google Analytics, which src only imports.

namespace Tapjoy
{
	// Placeholder: src imports this namespace and names nothing in it.
	internal static class Placeholder
	{
	}
}

namespace SimpleJSON
{
	// Placeholder: src imports this namespace and names nothing in it.
	internal static class Placeholder
	{
	}
}

namespace SA.Analytics.Google
{
	// Placeholder: src imports this namespace and names nothing in it.
	internal static class Placeholder
	{
	}
}
