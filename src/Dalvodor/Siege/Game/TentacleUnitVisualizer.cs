/*
 * Raises a patch of broken ground under the unit when it spawns and lowers it again on death.
 * RiseBrokenGround detaches the ground root so it no longer follows the unit's transform, and
 * SinkBrokenGround and HandleUnspawn reattach it to the unit. Both coroutines fade the crack
 * material's alpha in step with the ground motion.
 */
using UnityEngine;
using System.Collections;

namespace Dalvodor.Siege.Game
{
	public class TentacleUnitVisualizer : UnitVisualizer
	{
		public Transform brokenGroundRoot;
        public Transform brokenGround;
        public MeshRenderer brokenGroundMesh;
        public MeshRenderer groundCracks;
        public float groundHeight;
        public float groundRiseDuration;
        public AnimationCurve groundRiseCurve;
        public float groundSinkDuration;
        public AnimationCurve groundSinkCurve;
        
        public override void Init(Unit unit)
        {
            base.Init(unit);
            StartCoroutine(RiseBrokenGround());
        }

        protected IEnumerator RiseBrokenGround()
        {
			brokenGroundRoot.parent = null;

            // The configured color is the end state; only its alpha is zeroed for the start, so
            // the cracks fade in.
            Color startColor = groundCracks.material.color;
            Color endColor = groundCracks.material.color;
            startColor.a = 0.0f;
            groundCracks.material.color = startColor;
            
            Vector3 endPos = brokenGround.localPosition;
            // The ground starts groundHeight below its authored position and rises back up to it.
            brokenGround.localPosition -= Vector3.up*groundHeight;
            Vector3 startPos = brokenGround.localPosition;
            float riseDelta = 0.0f;
            
            while (riseDelta < groundRiseDuration)
            {
                riseDelta += Time.deltaTime;
                // With a groundRiseDuration of 0.5, after 0.25 s t = 0.5, and the curve maps t to
                // the blend amount.
                float t = Mathf.Clamp01(riseDelta/groundRiseDuration);
                float lerpValue = groundRiseCurve.Evaluate(t);
                brokenGround.localPosition = Vector3.Lerp(startPos,endPos,lerpValue);

                groundCracks.material.color = Color.Lerp(startColor,endColor,lerpValue);

                yield return null;
            }

            // Snaps to the exact end values, because the curve value on the last frame may not be
            // exactly 1.
            groundCracks.material.color = endColor;
			brokenGround.localPosition = endPos;

        }

		public override void RunDeathSequence()
		{
            if (teamRenderer != null)
            {
                // Sets the rim color to fully transparent black on both the body and the ground
                // before the two sink coroutines run side by side.
                teamRenderer.material.SetColor("_RimColor", new Color(0,0,0,0));
            }
            brokenGroundMesh.material.SetColor("_RimColor", new Color(0,0,0,0));
            StartCoroutine( SinkBrokenGround() );
            StartCoroutine( SinkUnit() );
        }
        
        protected IEnumerator SinkBrokenGround()
        {
			// Reattached first, so the ground moves with the unit while it sinks.
			brokenGroundRoot.parent = this.transform;
            
            Vector3 startPos = brokenGround.localPosition;
            Vector3 endPos = brokenGround.localPosition - Vector3.up*groundHeight;

            Color startColor = groundCracks.material.color;
            Color endColor = startColor;
            endColor.a = 0.0f;

            float sinkDelta = 0.0f;
            
            while (sinkDelta < groundSinkDuration)
            {
                sinkDelta += Time.deltaTime;
                float t = Mathf.Clamp01(sinkDelta/groundSinkDuration);
                float lerpValue = groundSinkCurve.Evaluate(t);
                brokenGround.localPosition = Vector3.Lerp(startPos,endPos,lerpValue);

                groundCracks.material.color = Color.Lerp(startColor,endColor,lerpValue);

                yield return null;
            }

            brokenGround.localPosition = endPos;
            groundCracks.enabled = false;

            // Reading .material made a per-renderer copy, which is destroyed once the cracks are
            // hidden.
            Destroy(groundCracks.material);
        }

		public override void HandleUnspawn()
		{
			// Reattached before the base unspawn handling, so the detached ground is treated
			// together with this object.
			brokenGroundRoot.parent = this.transform;

			base.HandleUnspawn();
		}
	}
}
