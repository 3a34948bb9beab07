// Namespaces that some files import but from which nothing is used by name. A namespace exists
// only through a type in it, so each holds one placeholder.

namespace Brameren.Localization
{
	internal static class Placeholder
	{
	}
}

namespace Brameren.Extensions
{
	internal static class Placeholder
	{
	}
}

namespace Brameren.ReportGenerator
{
	internal static class Placeholder
	{
	}
}

namespace WrestlerDie
{
	internal static class Placeholder
	{
	}
}

namespace xpUtil
{
	internal static class Placeholder
	{
	}
}

namespace MoPuck.Util
{
	internal static class Placeholder
	{
	}
}
