/*
 * Stack choice, US or EU, and the Android push provider options, including NONE.
 */
namespace SwrveUnity
{
    public enum Stack
    {
        US, EU
    };

    public enum AndroidPushProvider
    {
        GOOGLE_GCM,
        AMAZON_ADM, // supported in Unity only
        GOOGLE_FIREBASE,
        NONE
    }
}
