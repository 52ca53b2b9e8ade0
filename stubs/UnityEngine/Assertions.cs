// Stand-in for UnityEngine.Assertions: a failed assertion is logged as an error, as Unity does
// while Assert.raiseExceptions is off.
namespace UnityEngine.Assertions
{
	public static class Assert
	{
		public static bool raiseExceptions = false;

		public static void IsNotNull(object value, string message) {
			bool isNull = value is Object o ? o == null : value == null;
			if (!isNull) return;
			if (raiseExceptions) throw new AssertionException("Value was Null", message);
			Debug.LogError("Assertion failed. Value was Null\n" + message);
		}
		public static void IsTrue(bool condition, string message) {
			if (condition) return;
			if (raiseExceptions) throw new AssertionException("Value was False", message);
			Debug.LogError("Assertion failed. Value was False\n" + message);
		}
	}

	public class AssertionException : System.Exception
	{
		public AssertionException(string message, string userMessage) : base(message + "\n" + userMessage) { }
	}
}
