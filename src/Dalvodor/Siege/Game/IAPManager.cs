namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// The store purchase flow: a purchase waits as pending until the server has checked it.
	/// </summary>
	public class IAPManager
	{
		public string pendingSku;

		public void ConfirmPendingPurchase(bool succeeded)
		{
			ConfirmPendingPurchase(succeeded, 0d);
		}

		public void ConfirmPendingPurchase(bool succeeded, double localPrice)
		{
			pendingSku = null;
		}
	}
}
