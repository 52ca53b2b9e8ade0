// Stand-in for Unity's social platform API (UnityEngine.SocialPlatforms): src only imports the
// namespace and uses none of its types.
namespace UnityEngine.SocialPlatforms
{
	internal static class Placeholder { }
}
