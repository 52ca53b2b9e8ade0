/*
 * Gives an in-app purchase receipt as a Base64-encoded string.
 */
namespace SwrveUnity.IAP
{
    public interface IapReceipt
    {
        string GetBase64EncodedReceipt();
    }
}
