/*
 * Internal tween target: applies a value from a float percentage and reports duration, time-scale
 * handling and target validity.
 */
namespace TMPro
{
#pragma warning disable 0693

    internal interface ITweenValue
    {
        void TweenValue(float floatPercentage);

        bool ignoreTimeScale
        {
            get;
        }

        float duration
        {
            get;
        }

        bool ValidTarget();
    }
}
