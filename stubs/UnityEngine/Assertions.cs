// Stand-in for UnityEngine.Assertions: a failed assertion is logged as an error, as Unity does
// by default (exceptions off).
namespace UnityEngine.Assertions
{
	public static class Assert
	{
		public static void IsNotNull(object value, string message) {
			bool isNull = value is Object o ? o == null : value == null;
			if (!isNull) return;
			Debug.LogError("Assertion failed. Value was Null\n" + message);
		}
	}
}
