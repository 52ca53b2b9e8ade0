/*
 * Animates one soul flying from its start point to a moving target while it shrinks as its mana
 * value drains. Init places the soul and fixes its path, spin and starting sizes. The owning
 * effect then calls UpdateSoulPosition and UpdateSoulDecay each frame. The root follows the target
 * and spins, soulTransformH holds the horizontal offset along the root's local z, and
 * soulTransformV sets the height. The soul ends through ConsumeSoul or KillSoul; whichever runs
 * first sets a flag that makes both of them no-ops afterwards.
 */
using System;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class ConsumableSoulVisualizer : MonoBehaviour
    {
        public Transform soulTransformH;
        public Transform soulTransformV;

        public long maxManaValue;
        
        public ParticleSystem soulShine;
        /// <summary>
        /// x is the size at zero mana, y is the full size for souls starting at 2000 mana or less,
        /// and z is the full size for larger ones; the trail width and time ranges use the same
        /// layout.
        /// </summary>
        public Vector3 shineSizeRange;
        public Color[] shineColors;

        public TrailRenderer trail;
        public Vector3 trailWidthRange;
        public Vector3 trailTimeRange;
        public Gradient[] trailColors;
        
        public ParticleSystem[] killEffects;

        public AnimationCurve horizontalMoveCurveMax;
        public AnimationCurve horizontalMoveCurveMin;
        public AnimationCurve verticalMoveCurve;
        public AnimationCurve spinCurve;
        public Vector2 spinRadiusRange;
        public Vector2 spinSpeedRange;
        

        
        private int _teamIndex;
        private ConsumableSoul _soul;
        private float localStartZ;
        private float startY;

        private float maxSpinSpeed;
        private float currentSpinSpeed;
        private float spinDirection;

        /// <summary>
        /// Where the start distance lies within spinRadiusRange, from 0 to 1; it blends the two
        /// horizontal curves and scales the spin speed.
        /// </summary>
        private float distanceLerpValue;

        private bool consumed;
        private bool killed;

        public Transform positionTarget { get; set; }
        public float moveDuration { get; private set; }
        public float moveTimeRemaining { get; private set; }
        public float manaValuePercent { get; private set; }

        /// <summary>
        /// Two-curve MinMaxCurve, so Evaluate(time, distanceLerpValue) blends
        /// horizontalMoveCurveMin at 0 with horizontalMoveCurveMax at 1.
        /// </summary>
        private ParticleSystem.MinMaxCurve horizontalMoveRange;

        private Color startingTrailColor;

        private long startingManaValue;
        private float startingShineSize;
        private float startingTrailWidth;
        private float startingTrailTime;
        
        public void Init(int teamIndex, ConsumableSoul soul, Transform targetTransform)
        {
            _teamIndex = teamIndex;
            _soul = soul;
            positionTarget = targetTransform;
            
            // moveRemaining is in milliseconds and the visual timer runs in seconds, so 1500
            // becomes 1.5.
            moveTimeRemaining = (soul.moveRemaining / 1000f);
            moveDuration = moveTimeRemaining;

            var startPos = soul.startPosition.ToVector3();
            // The root faces the start point, so once soulTransformH is placed there its local z
            // is the distance out along the root's forward axis, which UpdateSoulPosition scales
            // back toward the root.
            transform.LookAt(startPos);
            soulTransformH.position = startPos;
            
            localStartZ = soulTransformH.localPosition.z;
            startY = soulTransformV.position.y;
            
            spinDirection = UnityEngine.Random.value > 0.5f ? 1f : -1f;

            horizontalMoveRange = new ParticleSystem.MinMaxCurve();
            horizontalMoveRange.mode = ParticleSystemCurveMode.TwoCurves;
            horizontalMoveRange.curveMultiplier = 1f;
            horizontalMoveRange.curveMin = horizontalMoveCurveMin;
            horizontalMoveRange.curveMax = horizontalMoveCurveMax;

            var distToTravel = Mathf.Clamp(localStartZ, spinRadiusRange.x, spinRadiusRange.y);
            // Where the start lies in the range, 0 to 1: with a range of 2..10 and a start at 6
            // this gives 0.5.
            distanceLerpValue = (distToTravel - spinRadiusRange.x) / (spinRadiusRange.y - spinRadiusRange.x);
            // Closer starts spin faster: the cap is spinSpeedRange.y at distanceLerpValue 0 and .x
            // at 1, and the floor is half the cap at 0 and zero at 1. With a range of 90..360 and
            // a value of 0.5, the cap is 225, the floor is 56.25, and the speed is picked between
            // them.
            var maxSpinSpeedCap = Mathf.Lerp(spinSpeedRange.y, spinSpeedRange.x, distanceLerpValue);
            var minSpinSpeedCap = Mathf.Lerp(maxSpinSpeedCap * 0.5f, 0f, distanceLerpValue);
            maxSpinSpeed = UnityEngine.Random.Range(minSpinSpeedCap, maxSpinSpeedCap);

            var main = soulShine.main;
            main.startColor = shineColors[_teamIndex];

            trail.colorGradient = trailColors[_teamIndex];

            startingManaValue = _soul.currentManaValue;
            // Souls above 2000 mana get the z sizes; the x values are reached only as the mana
            // drains in UpdateSoulDecay.
            startingShineSize = startingManaValue <= 2000  ? shineSizeRange.y : shineSizeRange.z;
            startingTrailWidth = startingManaValue <= 2000  ? trailWidthRange.y : trailWidthRange.z;
            startingTrailTime = startingManaValue <= 2000  ? trailTimeRange.y : trailTimeRange.z;

            // Read after the team gradient is assigned, so the decay lerps the team's own second
            // colour key toward black; the gradient needs at least two colour keys.
            startingTrailColor = trail.colorGradient.colorKeys[1].color;
            
            // currentManaValue equals startingManaValue here, so this sets the full starting size,
            // width, time and colour before the first frame.
            UpdateSoulDecay();
            
            soulShine.Play();
            trail.Clear();
        }

        public long GetManaValue()
        {
            return _soul.currentManaValue;
        }
        
        public void UpdateSoulPosition(float deltaTime, float targetY)
        {
            moveTimeRemaining -= deltaTime;

            // The root sits on the target each frame, so only the offset child and the height
            // animate relative to it.
            transform.position = positionTarget.position;

            // Runs from 0 at launch to 1 at arrival; the clamp holds it at 1 once
            // moveTimeRemaining goes negative.
            var lerpPerc = 1f - Mathf.Clamp01(moveTimeRemaining / moveDuration);
            var moveLerpValue = horizontalMoveRange.Evaluate(lerpPerc, distanceLerpValue);

            // A curve value of 1 keeps the soul at its start distance, and 0 puts it on the root.
            var distance = localStartZ * moveLerpValue;
            soulTransformH.localPosition = new Vector3(0, 0, distance);

            if (maxSpinSpeed > 0f)
            {
                currentSpinSpeed = Mathf.Lerp(0, maxSpinSpeed, spinCurve.Evaluate(lerpPerc)) * spinDirection;
                // Turns the root about world up, which swings the offset child around the target;
                // Rotate takes degrees, so the speed is in degrees per second.
                transform.Rotate(Vector3.up * currentSpinSpeed * Time.deltaTime, Space.World);
            }

            // Eases from the starting height to targetY, which the caller passes each frame and
            // may change.
            var newY = startY + (targetY - startY) * verticalMoveCurve.Evaluate(lerpPerc);
            soulTransformV.position = new Vector3(soulTransformV.position.x, newY, soulTransformV.position.z);
        }

        public void UpdateSoulDecay()
        {
            // Fraction of the starting mana still left: 1 at Init, and 0.25 once 500 of 2000
            // remains. Size, trail time, colour and alpha lerp by it from their zero-mana values
            // up to the starting ones.
            manaValuePercent = (float)_soul.currentManaValue / (float)startingManaValue;
            
            var main = soulShine.main;
            main.startSize = Mathf.Lerp(shineSizeRange.x, startingShineSize, manaValuePercent);
            
            trail.startWidth = trail.endWidth = Mathf.Lerp(trailWidthRange.x, startingTrailWidth, manaValuePercent);
            trail.time = Mathf.Lerp(trailTimeRange.x, startingTrailTime, manaValuePercent);

            // colorKeys and alphaKeys are copies, so the edits show only after SetKeys is applied
            // and the gradient is assigned back to the trail.
            var colorKeys = trail.colorGradient.colorKeys;
            colorKeys[1].color = Color.Lerp(Color.black, startingTrailColor, manaValuePercent);
                
            var alphaKeys = trail.colorGradient.alphaKeys;
            alphaKeys[1].alpha = Mathf.Lerp(0f, 1f, manaValuePercent);
                
            var gradient = trail.colorGradient;
            gradient.SetKeys(colorKeys, alphaKeys);

            trail.colorGradient = gradient;
        }

        public void ConsumeSoul()
        {
            // Consuming and killing exclude each other; a repeat call after either one does
            // nothing.
            if (killed || consumed) return;

            consumed = true;
            transform.SetParent(null);
            // Stop halts emission while live particles finish, and the object is destroyed after
            // the shine's main duration so they can fade.
            soulShine.Stop();
            var main = soulShine.main;
            Destroy(gameObject, main.duration);
        }

        public void KillSoul()
        {
            if (killed || consumed) return;
            
            killed = true;
            transform.SetParent(null);
            soulShine.Stop();
            
            // The kill effect is parented under the soul, so destroying the object after the
            // effect's duration also removes the effect.
            var killEffect = Instantiate(killEffects[_teamIndex], soulTransformV);
            killEffect.transform.localPosition = Vector3.zero;
            killEffect.transform.localRotation = Quaternion.identity;
            killEffect.Play();

            // The trail is detached and set to autodestruct, so it outlives the destroyed soul and
            // removes itself once its points expire.
            trail.autodestruct = true;
            trail.transform.SetParent(null);
            
            Destroy(gameObject, killEffect.main.duration);
        }
    }
}
