// Stand-in for UnityEngine.Networking and UnityEngine.Animations: the project only imports them,
// and a using directive needs its namespace to hold a type.
namespace UnityEngine.Networking
{
	internal static class NamespacePlaceholder { }
}

namespace UnityEngine.Animations
{
	internal static class NamespacePlaceholder { }
}
