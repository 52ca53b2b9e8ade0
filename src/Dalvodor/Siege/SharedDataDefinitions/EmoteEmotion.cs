/*
 * Eleven emote emotions, numbered from 0 (Grin) to 10 (Angry) in declaration order.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public enum EmoteEmotion
    {
        Grin,
        Laugh,
        Tongue,
        ThumbsUp,
        Wink,
        Cool,
        Sleeping,
        Meh,
        Shocked,
        Cry,
        Angry
    }
}
