namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Locks the buttons that call the server while a request is in flight.
	/// </summary>
	public static class ButtonLimiter
	{
		public static bool ServerButtonsEnabled { get; private set; } = true;

		public static void DisableServerButtons()
		{
			ServerButtonsEnabled = false;
		}

		public static void EnableServerButtons()
		{
			ServerButtonsEnabled = true;
		}
	}
}
