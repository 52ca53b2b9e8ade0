/*
 * Shows a protection spell's field effect in its team's colour, times the effect's particles to
 * the spell's duration and, each frame, scales it to the card's current radius.
 * InitializeFieldEffect must run first: it picks the prefab before the base call creates the
 * effect, then caches the transform that Update waits for.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class ProtectionVisualization : RadiusSpellVisualization
    {
        public ProtectionCard protectionCard { get; set; }
        public GameObject[] teamColorFieldEffects;

        private Transform fieldEffectTransform;
        private float gameSpeedMultiplier = 1;

        public override void InitializeFieldEffect(CardStat cardStats, Lockstep.Math.Vector2Fixed origin)
        {
            // A team material index of 0 picks the first prefab and any other value the second, so
            // the array needs two entries.
            int index = GameCoordinator.instance.teamMaterialIndex[cardStats.playerIndex] == 0 ? 0 : 1;
            fieldEffectPrefab = teamColorFieldEffects[index];

            base.InitializeFieldEffect(cardStats, origin);

            fieldEffectTransform = this.fieldEffect.transform;

            if (GameCoordinator.instance != null && GameCoordinator.instance.gameSimulationContext != null && GameCoordinator.instance.gameSimulationContext.ruleset != null)
                gameSpeedMultiplier = GameCoordinator.instance.gameSimulationContext.ruleset.MatchRuleset.GameSpeedMultiplier / 1000f;

            ProtectionCardStat stats = cardStats as ProtectionCardStat;

            // Example: a circleDuration of 6000 at multiplier 2 gives a lifetime of 3.
            float lifetime = stats.circleDuration / gameSpeedMultiplier / 1000f;
            ParticleLifetimeModifier[] lifeTimeModifiers = fieldEffect.GetComponentsInChildren<ParticleLifetimeModifier>();
            foreach (ParticleLifetimeModifier mod in lifeTimeModifiers)
            {
                mod.SetParticleLifetime(lifetime, false);
            }

            ParticleDurationModifier[] durationModifiers = fieldEffect.GetComponentsInChildren<ParticleDurationModifier>();
            foreach (ParticleDurationModifier mod in durationModifiers)
            {
                mod.SetParticleDuration(lifetime, false);
            }

            fieldEffect.GetComponent<ParticleSystem>().Play();
        }

        public void Update()
        {
            if (fieldEffectTransform != null)
            {
                // Example: a currentRadius of 3000 with a base radius of 1.5 gives a scale of 2.
                float scale = (protectionCard.currentRadius / 1000f) / fieldEffectBaseRadius;
                fieldEffectTransform.localScale = Vector3.one * scale;
            }
        }
    }
}
