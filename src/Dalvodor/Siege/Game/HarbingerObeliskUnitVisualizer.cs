/*
 * Drives the look and sound of an obelisk that charges from the mana gathered by its
 * HarbingerSpawnAndDieEffect. On spawn, a coroutine raises the body from below ground. After that,
 * each frame while the unit is alive, the charge ratio fills and brightens the light beam, starts
 * the base shine effects in steps, grows the tendrils, raises and spins the obelisk and tunes the
 * looping audio. Once the rise is done, the charge also shakes the body.
 * ConsumeSoulsEffectVisualizer reads obeliskRiseValue to move its soul target. On death the
 * obelisk swaps to the broken mesh and stops its effects and audio before the base death sequence
 * runs.
 */
using System.Collections;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class HarbingerObeliskUnitVisualizer : UnitVisualizer
	{
		public float spawnOffsetY;
		public float spawnRiseDuration;
		public AnimationCurve spawnRiseCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

		public MeshRenderer baseMesh;
		
		public MeshRenderer brokenMesh;

		public MeshRenderer lightBeamMesh;
		public Material[] lightBeamMaterials;

		public Transform chargeShakeTransform;
		public float maxShakeMagnitude;
		public AnimationCurve shakeCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

		public Transform obeliskRoot;
		public float obeliskOffsetY;
		public float obeliskRiseSpeed;
		public AnimationCurve obeliskRiseCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

		public Vector2 obeliskRotateSpeedRange;
		public AnimationCurve obeliskRotateCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

		public ParticleSystem[] baseShineEffects;
		public Color[] baseShineColors;

		public ParticleSystem[] baseLightRaysEffects;
		public Color[] baseLightRaysColors;
		
		public ParticleSystem baseTendrils;
		public Vector2 tendrilSizeRange;
		public Color[] tendrilColors;

		public RotateObject rotator;
		public AudioClip rotateAudioClip;
		public Vector2 rotatePitchRange;
		public float rotateStartVolume;

		private bool spawnSequenceStarted;
		private bool spawnSequenceComplete;
		private Vector3 sinkTransformStartPosition;
		private Vector3 sinkTransformEndPosition;

		public float obeliskRiseValue { get; private set; }

		private Material lightBeamMaterial;
		private Color lightBeamBrightColor;
		private Color lightBeamDimColor;

		private int shaderFill;
		private int shaderColor;
		
		private HarbingerSpawnAndDieEffect harbingerSpawnEffect;
		
		private float shakeMagnitude;
		private Vector3 shakeStartPos;

		private float obeliskTargetY;

		private AudioSource rotateAudioSource;

		public override void Init(Unit unit)
		{
			base.Init(unit);
			
			baseMesh.sharedMaterial = teamRenderer.sharedMaterial;
			brokenMesh.sharedMaterial = teamRenderer.sharedMaterial;
			brokenMesh.enabled = false;

			// The team's beam material is assigned and the renderer's material is cached; the
			// per-frame fill and colour changes go to this cached material.
			lightBeamMesh.material = lightBeamMaterials[TeamSide];
			lightBeamMaterial = lightBeamMesh.material;
			// Property IDs are looked up once, so the per-frame SetFloat and SetColor calls avoid
			// string lookups.
			shaderColor = Shader.PropertyToID("_Color");
			shaderFill = Shader.PropertyToID("_FillAmount");
			
			lightBeamBrightColor = lightBeamMaterial.GetColor(shaderColor);
			// Same colour at 0.15 alpha; the beam moves from this toward full colour as the charge
			// fills.
			lightBeamDimColor = new Color(lightBeamBrightColor.r, lightBeamBrightColor.g, lightBeamBrightColor.b, 0.15f);
			
			shakeStartPos = chargeShakeTransform.localPosition;

			// The authored position is the end of the rise; the body starts spawnOffsetY lower,
			// and SpawnSequence lifts it back.
			sinkTransformEndPosition = sinkTransform.localPosition;
			sinkTransformStartPosition = sinkTransform.localPosition;
			sinkTransformStartPosition.y -= spawnOffsetY;
			sinkTransform.localPosition = sinkTransformStartPosition;
			
			// The obelisk starts at obeliskOffsetY and moves toward local y 0 as the charge fills.
			obeliskRoot.localPosition = new Vector3(0f, obeliskOffsetY, 0f);
			obeliskTargetY = obeliskOffsetY;

			for (var i = 0; i < baseShineEffects.Length; i++)
			{
				var shineMain = baseShineEffects[i].main;
				shineMain.startColor = baseShineColors[TeamSide];
				
				// Indexed with the shine loop's i, so baseLightRaysEffects needs at least as many
				// entries as baseShineEffects.
				var lightMain = baseLightRaysEffects[i].main;
				lightMain.startColor = baseLightRaysColors[TeamSide];
			}

			var tendrilMain = baseTendrils.main;
			// Two-colour gradient: each tendril particle gets a random colour between black and
			// the team colour.
			tendrilMain.startColor = new ParticleSystem.MinMaxGradient(Color.black, tendrilColors[TeamSide]);
		}

		protected override void Update()
		{
			base.Update();
			
			if (harbingerSpawnEffect == null)
			{
				// Looked up each frame until the effect exists on the unit.
				harbingerSpawnEffect = unit.GetUnitEffect<HarbingerSpawnAndDieEffect>();
			}

			if (!spawnSequenceStarted)
			{
				// The rise coroutine starts on the first Update only.
				spawnSequenceStarted = true;
				StartCoroutine(SpawnSequence());
			}

			if (unit.Alive && harbingerSpawnEffect != null)
			{
				// Charge from 0 to 1: 300 of the 1200 mana needed gives 0.25, and anything beyond
				// the amount needed clamps to 1.
				var manaRatio = Mathf.Clamp01((float)harbingerSpawnEffect.accumulatedManaValue / harbingerSpawnEffect.stat.manaValueForSpawn);
				
				// adjust visuals
				lightBeamMaterial.SetFloat(shaderFill, manaRatio);
				var newColor = Color.Lerp(lightBeamDimColor, lightBeamBrightColor, manaRatio);
				lightBeamMaterial.SetColor(shaderColor, newColor);

				for (var i = 0; i < baseShineEffects.Length; i++)
				{
					// Shine effect i starts once the ratio passes i/N. With four effects they
					// start above 0, 0.25, 0.5 and 0.75, and they stay on until death.
					if (manaRatio > (1f / baseShineEffects.Length * i) && !baseShineEffects[i].isPlaying)
					{
						baseShineEffects[i].Play();
					}
				}
				
				var tendrilMain = baseTendrils.main;
				tendrilMain.startSize = Mathf.Lerp(tendrilSizeRange.x, tendrilSizeRange.y, manaRatio);
				
				obeliskRiseValue = obeliskRiseCurve.Evaluate(manaRatio);
				obeliskTargetY = Mathf.Lerp(obeliskOffsetY, 0f, obeliskRiseValue);
				// Moves a deltaTime*obeliskRiseSpeed fraction of the remaining gap each frame, so
				// the obelisk eases toward the target instead of jumping.
				obeliskRoot.localPosition = new Vector3(0f, Mathf.Lerp(obeliskRoot.localPosition.y, obeliskTargetY, Time.deltaTime * obeliskRiseSpeed), 0f);
				
				var rotateLerp = obeliskRotateCurve.Evaluate(manaRatio);
				rotator.rotationSpeed = Mathf.Lerp(obeliskRotateSpeedRange.x, obeliskRotateSpeedRange.y, rotateLerp);

				if (rotateAudioSource == null)
				{
					// The looping source comes from AudioCleanUp and is searched for each frame
					// until it is found.
					var audioCleanup = GetComponent<AudioCleanUp>();
					if (audioCleanup != null && audioCleanup.loopingSource != null)
					{
						rotateAudioSource = audioCleanup.loopingSource;
					}
				}

				if (rotateAudioSource != null)
				{
					if (!rotateAudioSource.isPlaying)
					{
						// Restarts from the low pitch whenever it is not playing. The pitch then
						// rises, and the volume grows from rotateStartVolume times the sfx volume
						// to the full sfx volume, as the rotation curve advances.
						rotateAudioSource.clip = rotateAudioClip;
						rotateAudioSource.volume = AudioManager.instance.sfxVolume;
						rotateAudioSource.pitch = rotatePitchRange.x;
						rotateAudioSource.Play();
					}
					
					rotateAudioSource.pitch = Mathf.Lerp(rotatePitchRange.x, rotatePitchRange.y, rotateLerp);
					rotateAudioSource.volume = Mathf.Lerp(AudioManager.instance.sfxVolume * rotateStartVolume, AudioManager.instance.sfxVolume, rotateLerp);
				}
				
				if (spawnSequenceComplete)
				{
					// shake from charge
					shakeMagnitude = Mathf.Lerp(0f, maxShakeMagnitude, shakeCurve.Evaluate(manaRatio));
					if (shakeMagnitude > 0 && shakeTransform != null)
					{
						// Takes a fresh random offset from the rest position each frame, so the
						// shake never drifts; it waits for spawnSequenceComplete.
						chargeShakeTransform.localPosition = shakeStartPos + Random.insideUnitSphere * shakeMagnitude;
					}
				}
			}
		}
		
		public override void RunDeathSequence()
		{
			hideHealthBar = true;
			rotator.enabled = false;
			teamRenderer.enabled = false;
			lightBeamMesh.enabled = false;
			brokenMesh.enabled = true;
			
			// Returns the shaken body to its rest position before the broken mesh shows.
			chargeShakeTransform.localPosition = shakeStartPos;

			for (var i = 0; i < baseShineEffects.Length; i++)
			{
				baseShineEffects[i].Stop();
			}
			
			baseTendrils.Stop();
			
			if (rotateAudioSource != null)
			{
				rotateAudioSource.Stop();
			}
			
			base.RunDeathSequence();
		}
		
		private IEnumerator SpawnSequence()
		{
			var progress = 0f;
			// t can pass 1 on the last step, and the loop ends with progress just over the
			// duration.
			while (progress <= spawnRiseDuration)
			{
				progress += Time.deltaTime;
				var t = progress / spawnRiseDuration;
				sinkTransform.localPosition = Vector3.Lerp(sinkTransformStartPosition, sinkTransformEndPosition, spawnRiseCurve.Evaluate(t));
				yield return null;
			}

			// Snaps to the exact end position whatever the last curve value was, then lets the
			// charge shake start.
			sinkTransform.localPosition = sinkTransformEndPosition;
			spawnSequenceComplete = true;
		}
	}
}
