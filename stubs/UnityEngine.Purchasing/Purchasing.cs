// Stand-in for Unity IAP (UnityEngine.Purchasing): src only imports the namespace and uses none
// of its types.
namespace UnityEngine.Purchasing
{
	internal static class Placeholder { }
}
