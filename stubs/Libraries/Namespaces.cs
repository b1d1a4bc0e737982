// Stand-in for imported publisher and plugin namespaces from which nothing is used: they only need to exist.
// A namespace of a referenced assembly exists only through a public type, hence one empty marker class in each.
namespace TabTale.Services.ObjectModel
{
	public static class NamespaceMarker
	{
	}
}

namespace TabTale.Services.StateModel
{
	public static class NamespaceMarker
	{
	}
}

namespace TabTale.Plugins.Ads
{
	public static class NamespaceMarker
	{
	}
}

namespace TabTale.Publishing
{
	public static class NamespaceMarker
	{
	}
}

namespace Tabtale.TTPlugins
{
	public static class NamespaceMarker
	{
	}
}

namespace PushNotificationsLocalization
{
	public static class NamespaceMarker
	{
	}
}

namespace DG.Tweening
{
	public static class NamespaceMarker
	{
	}
}

namespace MoreMountains.NiceVibrations
{
	public static class NamespaceMarker
	{
	}
}

namespace VacuumShaders.CurvedWorld
{
	public static class NamespaceMarker
	{
	}
}

namespace Stores
{
	public static class NamespaceMarker
	{
	}
}
