/*
 * Social source values: Facebook, Game Center and Google Play.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public enum SocialSource
    {
        Facebook,
        GameCenter,
        GooglePlay
    }
}
