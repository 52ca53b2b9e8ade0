/*
 * Drives the sapper's visuals from fuse to explosion. AttackStarted lights the fuse and caches the
 * SapperAttack, FireAttack launches the unit, LateUpdate lifts it along a height curve while it
 * flies, and the death sequence swaps the model for a random explosion before destroying the
 * object. The flying flag set in FireAttack is read by LateUpdate and PlayCelebration. FireAttack
 * relies on AttackStarted having stored sapperAttack first.
 */
namespace Dalvodor.Siege.Game
{
	using UnityEngine;
	using System.Collections;

	public class SapperUnitVisualizer : UnitVisualizer
	{
		public ParticleSystem fuseEffect;

		public ParticleSystem rocketEffect;
		public ParticleSystem wildRocketEffect;

		public ParticleSystem[] explosionEffects;

		public AnimationCurve tallFlyHeightCurve;
		public AnimationCurve shortFlyHeightCurve;

		public AudioClip fuseAudioClip;
		public AudioClip[] launchAudioClips;
		public AudioClip[] wildLaunchAudioClips;
		public AudioClip[] explosionAudioClips;
        
		// Animation control
		private SapperAttack sapperAttack;
		/// <summary>
		/// Set by FireAttack and never cleared in this class, so any later FireAttack returns early
		/// and LateUpdate keeps moving the unit until it dies.
		/// </summary>
		private bool flying;
		private float flightDuration;
		/// <summary>
		/// Seconds elapsed since launch, divided by flightDuration to get the position along the
		/// curve.
		/// </summary>
		private float flightProgress;
		/// <summary>
		/// Taken from the target's effect parent height; it both scales the curve and picks the
		/// tall or the short curve.
		/// </summary>
		private float flightHeight;
		private float flightNoiseOffset;
		private Vector3 flightStartPos;
		private Coroutine flyCoroutine;

		public override void AttackStarted( int attackIndex, IUnitVisualizer otherUnit )
		{
			base.AttackStarted( attackIndex, otherUnit );

			fuseEffect.Play();

			if (fuseAudioClip != null)
			{
				AudioManager.instance.Play3DAudio( audioSource, fuseAudioClip );
			}
            
			sapperAttack = unit.unitAttack as SapperAttack;
		}

		public override void FireAttack( int attackIndex, IUnitVisualizer otherUnit )
		{
			if (flying) {
				return;
			}

            flying = true;
            flightProgress = 0.0f;
			flightStartPos = shakeTransform.localPosition;
			// flyingDuration is in milliseconds, so 1500 gives a 1.5 second flight.
			flightDuration = (unit.unitStatsModifier.unitStats.titanStat as SapperStat).flyingDuration/1000f;

			IUnityUnitVisualizer titan = otherUnit as IUnityUnitVisualizer;
			// If the other unit is not a Unity visualizer, flightHeight keeps the value it already
			// had.
			if (titan != null) {
				flightHeight = titan.effectParentTransform.localPosition.y;
			}

			fuseEffect.Stop();

			if (sapperAttack.wildFlight)
			{
				wildRocketEffect.Play();
				// Integer Random.Range excludes the upper bound; the length check also covers an
				// empty array, where Range(0,0) returns 0.
				int clipIndex = Random.Range(0,wildLaunchAudioClips.Length);
				if (wildLaunchAudioClips.Length > clipIndex && wildLaunchAudioClips[clipIndex] != null)
				{
					AudioManager.instance.Play3DAudio( audioSource, wildLaunchAudioClips[clipIndex] );
				}
			}
			else
			{
				rocketEffect.Play();
				int clipIndex = Random.Range(0,launchAudioClips.Length);
				if (launchAudioClips.Length > clipIndex && launchAudioClips[clipIndex] != null)
				{
					AudioManager.instance.Play3DAudio( audioSource, launchAudioClips[clipIndex] );
				}
			}

			hideHealthBar = true;

			if (shadowMeshes != null && shadowMeshes.Length > 0) {
				for (int i = 0; i < shadowMeshes.Length; i++) {
					shadowMeshes [i].enabled = false;
				}
			}

			// Launching sets the animator's death trigger; the explosion itself comes later, when
			// RunDeathSequence starts Explode.
			modelAnimator.SetTrigger(animDeathHash);
		}
        
		public override void AttackInterrupted( int attackIndex )
		{
			fuseEffect.Stop();
		}

		void LateUpdate(){
			// Skipped while animations are paused (animPauseStack above zero), so the flight
			// freezes along with the rest of the unit.
			if (unit != null && unit.Alive && flying && animPauseStack <= 0)
			{
                flightProgress += Time.deltaTime;

                // With a 1.5 s flight, 0.75 s in gives t = 0.5; once the flight time has passed, t
                // stays at 1 and holds the final curve height.
                float t = Mathf.Clamp01( flightProgress/flightDuration );

				// Targets 4 units high or more use the tall curve. The curve value is multiplied
				// by the height, so a curve value of 1 puts the unit at the target's effect
				// height.
				if (flightHeight >= 4)
				{
					float yOffset = tallFlyHeightCurve.Evaluate( t )*flightHeight;
					shakeTransform.localPosition = flightStartPos + Vector3.up*yOffset;
				}
				else
				{
					float yOffset = shortFlyHeightCurve.Evaluate( t )*flightHeight;
					shakeTransform.localPosition = flightStartPos + Vector3.up*yOffset;
				}
            }
        }

		public override void RunDeathSequence()
		{
			StartCoroutine( Explode() );
		}

		IEnumerator Explode()
		{
			fuseEffect.Stop();
			rocketEffect.Stop();
			wildRocketEffect.Stop();

			HideUnit();

			if (explosionEffects.Length > 0)
			{
				UnityEngine.Assertions.Assert.IsNotNull(projectileTargetTransform, "Please check SapperUnit.prefab");
				// The same random index picks the explosion audio clip, so clips pair with effects
				// by position; a missing clip only skips the sound.
				int explosionIndex = Random.Range(0,explosionEffects.Length);
				ParticleSystem explosion = GameObject.Instantiate( explosionEffects[explosionIndex], projectileTargetTransform.position, Quaternion.identity );
				ParticleSystem.MainModule explosionMain = explosion.main;
				// The spawned explosion removes itself after its main module's duration.
				Destroy( explosion.gameObject, explosionMain.duration );

				if (explosionAudioClips.Length > explosionIndex && explosionAudioClips[explosionIndex] != null)
				{
					AudioManager.instance.Play3DAudio( audioSource, explosionAudioClips[explosionIndex] );
				}
			}

			yield return new WaitForSeconds( sinkDelay );
            
			var audioCleanup = GetComponent<AudioCleanUp>();
			// When AudioCleanUp keeps the object alive for death audio, the visible part is hidden
			// and destruction waits for the rest of the first death clip. A 3 s clip with a
			// sinkDuration of 1 s waits 2 s, and the wait is never below 0.
			if (audioCleanup != null && audioCleanup.shouldIgnoreDestruction && onDeathAudioClips.Length > 0 && onDeathAudioClips[0] != null && sinkTransform != this.transform) {
				sinkTransform.gameObject.SetActive( false );
				float destroyDelay = Mathf.Max(onDeathAudioClips[0].length - sinkDuration, 0);

				// Only a material that differs from baseMaterial is destroyed, so the shared base
				// asset is left alone.
				if (teamRenderer.material != baseMaterial) {
					Destroy( teamRenderer.material, destroyDelay );
				}
				Destroy( this.gameObject, destroyDelay );
			} else {
				if (teamRenderer.material != baseMaterial) {
					Destroy( teamRenderer.material );
				}

				Destroy( this.gameObject );
			}
		}

        public override void PlayCelebration(bool winner)
        {
            // A sapper already in flight explodes when the battle ends instead of celebrating.
            if (flying)
            {
                RunDeathSequence();
            }
            else
            {
                if (animPauseStack <= 0)
                {
                    if (winner)
                    {
                        if (modelAnimator != null)
                        {
                            modelAnimator.SetFloat(animCycleHash, Random.value);
                            modelAnimator.SetTrigger(animCelebrationHash);
                        }
                    }
                    else
                    {
                        AnimateIdle();
                    }
                }
            }
        }
	}
}
