/*
 * Example menu page where a product is typed in and sent to the Facebook canvas Pay dialog, with
 * the result passed to HandleResult.
 */
using Facebook.Unity;

namespace Facebook.Unity.Example
{
    internal class Pay : MenuBase
    {
        private string payProduct = string.Empty;

        protected override void GetGui()
        {
            this.LabelAndTextField("Product: ", ref this.payProduct);

            if (this.Button("Call Pay"))
            {
                CallFBPay();
            }

            UnityEngine.GUILayout.Space(10);
        }

        private void CallFBPay()
        {
            FacebookDelegate<IPayResult> callback = this.HandleResult;
            // Uses action "purchaseitem" and quantity 1; the remaining optional pay arguments are
            // passed as null.
            FB.Canvas.Pay(
                this.payProduct,
                "purchaseitem",
                1,
                null,
                null,
                null,
                null,
                null,
                callback);
        }
    }
}
