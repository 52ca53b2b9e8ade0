/*
 * Animates a target transform's local scale toward a multiple of its first-recorded scale and
 * back, running at most one resize coroutine at a time. The enlarge call fixes the target and its
 * baseline scale. The shrink call returns to that baseline, so it must follow at least one enlarge
 * call.
 */
using System.Collections;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class UnitResizer : MonoBehaviour
    {
        Vector3 initialScale;
        Transform resizingTarget;
        Coroutine resizeCoroutine;

        private void OnDestroy()
        {
            StopAllCoroutines();
        }

        public void StartEnlargeVisualizer(Transform target, float secondsToEnlarge, float growFactor)
        {
            if(resizeCoroutine != null)
            {
                StopCoroutine(resizeCoroutine);
            }

            // Only the first call records the target and baseline, so later calls ignore their
            // target argument and growFactor never compounds: with a baseline of 1 and growFactor
            // 2, repeated calls still aim for 2.
            if(resizingTarget == null)
            {
                resizingTarget = target;
                initialScale = resizingTarget.localScale;
            }

            // Starting from the current scale keeps an interrupted animation continuous instead of
            // jumping.
            Vector3 fromScale = resizingTarget.localScale;
            Vector3 toScale = initialScale * growFactor;
            resizeCoroutine = StartCoroutine(ResizeVisualizer(fromScale, toScale, secondsToEnlarge));
        }
        
        public void ShrinkVisualizer(float secondsToEnlarge)
        {
            if (resizeCoroutine != null)
            {
                StopCoroutine(resizeCoroutine);
            }

            Vector3 fromScale = resizingTarget.localScale;
            Vector3 toScale = initialScale;
            resizeCoroutine = StartCoroutine(ResizeVisualizer(fromScale, toScale, secondsToEnlarge));
        }

        IEnumerator ResizeVisualizer(Vector3 fromScale, Vector3 toScale, float secondsToEnlarge)
        {
            float timePassed = 0;
            // A duration of zero or less skips the loop and the scale snaps straight to toScale.
            while (timePassed < secondsToEnlarge)
            {
                resizingTarget.localScale = Vector3.Lerp(fromScale, toScale, timePassed / secondsToEnlarge);
                yield return null;
                timePassed += Time.deltaTime;
            }
            // Sets the exact end value, since the last interpolation step uses a fraction below 1.
            resizingTarget.localScale = toScale;
            // Clearing the handle keeps the next resize call from stopping a coroutine that has
            // already finished.
            resizeCoroutine = null;
        }
    }
}
