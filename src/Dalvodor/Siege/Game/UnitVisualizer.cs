using System.Collections;
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// A unit's look: follows its simulated position and rotation and shows what happens to it:
	/// attack windups and shots (its EffectPlayers, by attack index), hits taken, effects, its
	/// death and sinking away. Team colours come from GameCoordinator.teamMaterialIndex (through
	/// UnitTeamColor when the prefab has one). Unit kinds with their own look derive from it.
	/// </summary>
	public class UnitVisualizer : MonoBehaviour, IUnitVisualizer, IUnitAttackVisualizer, IUnitMovementVisualizer, IUnityUnitVisualizer
	{
		public static int colorHash = Shader.PropertyToID("_Color");
		protected static readonly int animDeathHash = Animator.StringToHash("Death");
		protected static readonly int animCycleHash = Animator.StringToHash("Cycle");
		protected static readonly int animCelebrationHash = Animator.StringToHash("Celebrate");
		protected static readonly int animRunHash = Animator.StringToHash("Run");
		protected static readonly int animIdleHash = Animator.StringToHash("Idle");

		public Unit unit;
		public Renderer teamRenderer;
		public Renderer[] shadowMeshes;
		public Animator modelAnimator;
		public Transform shakeTransform;
		public Transform sinkTransform;
		public Transform projectileTargetTransform;
		public EffectPlayer[] attackWindupEffects;
		public EffectPlayer[] attackEffects;
		public ParticleSystem unitEffect;
		public ParticleSystem spawnEffect;
		public ParticleSystem deathEffect;
		public AudioSource audioSource;
		public AudioClip[] hitAudioClips;
		public AudioClip[] onDeathAudioClips;
		public bool randomizeHitAudio;
		public float sinkDelay = 1f;
		public float sinkDuration = 1f;
		public float deathAnimMultiplier = 1f;
		// UnitTeamColor sets these from the unit visualizer factory.
		[System.NonSerialized] public Color damageColor = Color.black;
		[System.NonSerialized] public Color deathColor = new Color(0.25f, 0.25f, 0.25f, 0.6f);
		[System.NonSerialized] public bool hideHealthBar;

		protected readonly List<UnitEffectVisualizer> effectVisualizers = new List<UnitEffectVisualizer>();
		protected Material baseMaterial;
		// Above zero while the unit is held (frozen, petrified): its animations stand still.
		protected int animPauseStack;
		private float damageFlashRemaining;
		private Color colorBeforeFlash;
		private Slider healthBar;

		public int TeamSide { get; protected set; }
		public Transform effectParentTransform { get { return transform; } }
		Transform IUnityUnitVisualizer.shakeTransform { get { return shakeTransform; } }
		public Renderer unitTeamRenderer { get { return teamRenderer; } }
		public float unitRadius { get { return unit.RadiusFixed / 1000f; } }
		public float unitMilliManaCost { get { return unit.unitStatsModifier.unitStats.lifeStat.milliManaValue; } }
		public bool isTitan { get { return unit.unitStatsModifier.lifeStat.isTitan; } }

		public virtual void Init(Unit unit)
		{
			this.unit = unit;
			// A battle without a coordinator (headless) keeps each player's own colour.
			TeamSide = GameCoordinator.instance != null ? GameCoordinator.instance.teamMaterialIndex[unit.playerIndex] : unit.playerIndex;
			var teamColor = GetComponent<UnitTeamColor>();
			if (teamColor != null) {
				teamColor.SetTeamColor(this, TeamSide);
			}
			baseMaterial = teamRenderer.sharedMaterial;
			PlaceAtUnit();
			if (spawnEffect != null) {
				spawnEffect.Play();
			}
		}

		protected virtual void Update()
		{
			if (unit != null && unit.Alive) {
				PlaceAtUnit();
				// A spell's tint set or taken off during the flash is what the flash goes back to.
				if (damageFlashRemaining > 0f && teamRenderer.material.GetColor(colorHash) != damageColor) {
					colorBeforeFlash = teamRenderer.material.GetColor(colorHash);
					teamRenderer.material.SetColor(colorHash, damageColor);
				}
				if (damageFlashRemaining > 0f && (damageFlashRemaining -= Time.deltaTime) <= 0f) {
					teamRenderer.material.SetColor(colorHash, colorBeforeFlash);
				}
			}
			// A living unit's bar, unless its look or the game (replays) hides it.
			if (unit != null && unit.Alive && !hideHealthBar && MockHealthBarUI.instance != null && !GameMaster.instance.hideHealthBars) {
				if (healthBar == null) {
					healthBar = MockHealthBarUI.instance.CreateHealthBar();
					HandleHealthChange();
				}
				MockHealthBarUI.instance.UpdateHealthBarPos(unit, transform.position, healthBar);
			} else if (healthBar != null) {
				Destroy(healthBar.gameObject);
			}
		}

		private void PlaceAtUnit()
		{
			transform.position = unit.Position.ToVector3();
			transform.rotation = Quaternion.Euler(0f, unit.Rotation / 1000f, 0f);
		}

		public virtual void HandleDeath()
		{
			RunDeathSequence();
		}

		/// <summary>
		/// The death animation and effect, the body fading to the death colour, then SinkUnit.
		/// </summary>
		public virtual void RunDeathSequence()
		{
			hideHealthBar = true;
			if (deathEffect != null) {
				deathEffect.Play();
			}
			if (onDeathAudioClips.Length > 0) {
				PlayAudio(onDeathAudioClips[0]);
			}
			modelAnimator.speed = deathAnimMultiplier;
			modelAnimator.SetTrigger(animDeathHash);
			teamRenderer.material.shader = Shader.Find("Custom/Unlit-Alpha");
			teamRenderer.material.SetColor(colorHash, deathColor);
			StartCoroutine(SinkUnit());
		}

		/// <summary>
		/// After the death animation the body sinks into the ground and the visualizer goes; a
		/// death sound that must outlive it keeps the (hidden) object until the sound ends.
		/// </summary>
		public IEnumerator SinkUnit()
		{
			yield return new WaitForSeconds(sinkDelay / deathAnimMultiplier);
			Vector3 start = sinkTransform.localPosition;
			for (float t = 0f; t < sinkDuration; t += Time.deltaTime) {
				sinkTransform.localPosition = start + Vector3.down * (2f * unitRadius * t / sinkDuration);
				yield return null;
			}
			float destroyDelay = 0f;
			var audioCleanup = GetComponent<AudioCleanUp>();
			if (audioCleanup != null && audioCleanup.shouldIgnoreDestruction && onDeathAudioClips.Length > 0 && onDeathAudioClips[0] != null && sinkTransform != transform) {
				sinkTransform.gameObject.SetActive(false);
				destroyDelay = Mathf.Max(onDeathAudioClips[0].length - sinkDuration, 0);
			}
			if (teamRenderer.material != baseMaterial) {
				Destroy(teamRenderer.material, destroyDelay);
			}
			Destroy(gameObject, destroyDelay);
		}

		public virtual void HandleUnspawn()
		{
			if (healthBar != null) Destroy(healthBar.gameObject);
			Destroy(gameObject);
		}

		public virtual void HandleDamage()
		{
			if (teamRenderer.material.GetColor(colorHash) != damageColor) {
				colorBeforeFlash = teamRenderer.material.GetColor(colorHash);
			}
			teamRenderer.material.SetColor(colorHash, damageColor);
			damageFlashRemaining = 0.1f;
		}

		public virtual void HandleHealthChange()
		{
			if (healthBar != null) healthBar.value = unit.unitLife.currentLifeFraction / 1000f;
		}

		/// <summary>
		/// A unit pushed or held in place stands still in its animation for that long.
		/// </summary>
		public virtual void HandleForcedMovement(long duration)
		{
			if (isActiveAndEnabled) {
				StartCoroutine(PauseAnimations(duration / 1000f));
			}
		}

		private IEnumerator PauseAnimations(float seconds)
		{
			animPauseStack++;
			modelAnimator.speed = 0f;
			yield return new WaitForSeconds(seconds);
			if (--animPauseStack <= 0) {
				modelAnimator.speed = 1f;
			}
		}

		public virtual void HandleAttackSpeedChange(long multiplier) { }

		public virtual void PlayCelebration(bool winner)
		{
			if (animPauseStack > 0) {
				return;
			}
			if (winner && modelAnimator != null) {
				modelAnimator.SetFloat(animCycleHash, Random.value);
				modelAnimator.SetTrigger(animCelebrationHash);
			} else if (!winner) {
				AnimateIdle();
			}
		}

		public virtual void SetAnimationMode(int mode) { }

		public virtual void AttackStarted(int attackIndex, IUnitVisualizer otherUnit)
		{
			PlayEffect(attackWindupEffects, attackIndex, otherUnit);
		}

		public virtual void AttackHitTarget(int attackIndex, IUnitVisualizer otherUnit)
		{
			PlayHitAudio(randomizeHitAudio ? -1 : attackIndex);
			FireAttack(attackIndex, otherUnit);
		}

		/// <summary>
		/// The shot itself: the windup ends and the attack's effect plays towards the target.
		/// </summary>
		public virtual void FireAttack(int attackIndex, IUnitVisualizer otherUnit)
		{
			StopEffect(attackWindupEffects, attackIndex);
			PlayEffect(attackEffects, attackIndex, otherUnit);
		}

		public virtual void AttackKilledEnemy(IUnitVisualizer otherUnit) { }

		public virtual void AttackInterrupted(int attackIndex)
		{
			StopEffect(attackWindupEffects, attackIndex);
		}

		private static void PlayEffect(EffectPlayer[] effects, int index, IUnitVisualizer target)
		{
			if (index < effects.Length && effects[index] != null) {
				var targetVisualizer = target as UnitVisualizer;
				effects[index].Play(targetVisualizer != null ? targetVisualizer.projectileTargetTransform : null);
			}
		}

		private static void StopEffect(EffectPlayer[] effects, int index)
		{
			if (index < effects.Length && effects[index] != null) {
				effects[index].Stop();
			}
		}

		/// <summary>
		/// The hit sound of that attack, or a random one for -1.
		/// </summary>
		public void PlayHitAudio(int index = -1)
		{
			if (hitAudioClips.Length > 0) {
				PlayAudio(hitAudioClips[index < 0 ? Random.Range(0, hitAudioClips.Length) : Mathf.Min(index, hitAudioClips.Length - 1)]);
			}
		}

		private void PlayAudio(AudioClip clip)
		{
			if (clip != null) {
				AudioManager.instance.Play3DAudio(audioSource, clip);
			}
		}

		public virtual void AnimateIdle()
		{
			if (modelAnimator != null) modelAnimator.SetTrigger(animIdleHash);
		}
		public virtual void AnimateRun()
		{
			if (modelAnimator != null) modelAnimator.SetTrigger(animRunHash);
		}
		public virtual void ApplyVisualizerKnockback(Vector2Fixed direction, int knockbackDuration, int knockbackSpeed) { }

		public void OnEffectVisualizerAdded(UnitEffectVisualizer visualizer)
		{
			effectVisualizers.Add(visualizer);
		}

		public void OnEffectVisualizerRemoved(UnitEffectVisualizer visualizer)
		{
			effectVisualizers.Remove(visualizer);
		}

		public virtual void HideUnit()
		{
			SetShown(false);
		}

		public virtual void UnhideUnit()
		{
			SetShown(true);
		}

		private void SetShown(bool shown)
		{
			teamRenderer.enabled = shown;
			foreach (var shadow in shadowMeshes) {
				shadow.enabled = shown;
			}
		}
	}

	/// <summary>
	/// The look of an effect on a unit, held under the unit's visualizer while the effect lasts.
	/// </summary>
	public class UnitEffectVisualizer : MonoBehaviour, IUnitEffectVisualizer
	{
		protected IUnityUnitVisualizer owner;

		public virtual void Init(Unit unit)
		{
			owner = unit.unitVisualizer as IUnityUnitVisualizer;
			if (owner != null) {
				transform.SetParent(owner.effectParentTransform);
				owner.OnEffectVisualizerAdded(this);
			}
		}

		public virtual void RemoveEffect()
		{
			if (owner != null) {
				owner.OnEffectVisualizerRemoved(this);
			}
			Destroy(gameObject);
		}

		public virtual void UpdateEffect(Unit unit, long accumulatedMilliseconds) { }
		public virtual void TickEffect() { }
	}

	/// <summary>
	/// The look of an effect in its team's colour: its particles take the colour of the unit's
	/// team, playOnAdd play while the effect lasts and playOnTick on each of its ticks; when it
	/// ends they stop and the object goes destroyVisualDelay later, so they can fade.
	/// </summary>
	public class UnitEffectVisualizerTeamColor : UnitEffectVisualizer, IUnitEffectVisualizer
	{
		public ParticleSystem[] playOnAdd;
		public ParticleSystem[] playOnTick;
		public Color[] teamColors;
		public float destroyVisualDelay = 1f;

		public override void Init(Unit unit)
		{
			base.Init(unit);
			int team = GameCoordinator.instance.teamMaterialIndex[unit.playerIndex] == 0 ? 0 : 1;
			foreach (var particles in playOnAdd) {
				SetTeamColor(particles, team);
				particles.Play();
			}
			foreach (var particles in playOnTick) {
				SetTeamColor(particles, team);
			}
		}

		private void SetTeamColor(ParticleSystem particles, int team)
		{
			if (team < teamColors.Length) {
				var main = particles.main;
				main.startColor = teamColors[team];
			}
		}

		public override void TickEffect()
		{
			foreach (var particles in playOnTick) {
				particles.Play();
			}
		}

		public override void RemoveEffect()
		{
			foreach (var particles in playOnAdd) {
				particles.Stop();
			}
			if (owner != null) {
				owner.OnEffectVisualizerRemoved(this);
			}
			// Detached, so it stays to fade even when the unit's visualizer goes.
			transform.SetParent(null, true);
			Destroy(gameObject, destroyVisualDelay);
		}
	}

	/// <summary>
	/// Gives each unit the visualizer the scene sets for its unit id (unitVisualizers) and each
	/// effect the one set for its effect id (effectVisualizers), as copies under the factory; a
	/// unit or effect the scene sets none for gets the plain one.
	/// </summary>
	public class UnitVisualizerFactory : MonoBehaviour, IUnitVisualizerFactory
	{
		public UnitVisualizer[] unitVisualizers;
		public UnitEffectVisualizer[] effectVisualizers;
		public Color[] damageColor;
		public Color deathColor = new Color(0.25f, 0.25f, 0.25f, 0.6f);

		public virtual IUnitVisualizer CreateVisualizer(int unitIdentifier, Unit unit, int playerIndex)
		{
			UnitVisualizer prefab = unitIdentifier < unitVisualizers.Length ? unitVisualizers[unitIdentifier] : null;
			UnitVisualizer visualizer;
			if (prefab != null) {
				visualizer = Instantiate(prefab, transform);
			} else {
				var visualizerObject = new GameObject("Unit " + unitIdentifier);
				visualizerObject.transform.SetParent(transform);
				visualizer = visualizerObject.AddComponent<UnitVisualizer>();
			}
			visualizer.Init(unit);
			return visualizer;
		}

		public virtual IUnitEffectVisualizer CreateEffectVisualizer(GameConstants.UnitEffectId effectIdentifier, Unit unit)
		{
			int index = (int)effectIdentifier;
			UnitEffectVisualizer prefab = index < effectVisualizers.Length ? effectVisualizers[index] : null;
			UnitEffectVisualizer visualizer = prefab != null ? Instantiate(prefab, unit.Position.ToVector3(), Quaternion.identity)
				: new GameObject(effectIdentifier.ToString()).AddComponent<UnitEffectVisualizer>();
			visualizer.Init(unit);
			return visualizer;
		}

		public virtual void LoadUnitResources(int unitIdentifier)
		{
		}
	}

	/// <summary>
	/// Loads each unit's prefab from Resources ("Units/&lt;id&gt;") before the battle and makes the
	/// unit's visualizer from it; a unit without one gets the plain visualizer.
	/// </summary>
	public class ResourceLoadingUnitVisualizerFactory : UnitVisualizerFactory
	{
		private readonly Dictionary<int, GameObject> prefabs = new Dictionary<int, GameObject>();

		public override void LoadUnitResources(int unitIdentifier)
		{
			if (!prefabs.ContainsKey(unitIdentifier)) {
				prefabs[unitIdentifier] = Resources.Load<GameObject>("Units/" + unitIdentifier);
			}
		}

		public override IUnitVisualizer CreateVisualizer(int unitIdentifier, Unit unit, int playerIndex)
		{
			GameObject prefab;
			if (!prefabs.TryGetValue(unitIdentifier, out prefab) || prefab == null) {
				return base.CreateVisualizer(unitIdentifier, unit, playerIndex);
			}
			var visualizer = Instantiate(prefab, transform).GetComponent<UnitVisualizer>();
			visualizer.Init(unit);
			return visualizer;
		}
	}
}
