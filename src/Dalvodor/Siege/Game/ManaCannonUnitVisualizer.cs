/*
 * Drives a mana cannon's beam visuals and sound from the same numbers the attack uses to compute
 * damage. Each fired tick recomputes that damage, which grows in whole steps the longer the unit
 * keeps hitting. Its fraction of the maximum sets beam width, particle emission, particle size and
 * sound pitch. The looping beam sound comes from an AudioCleanUp component on first use, starts
 * when a beam begins and is faded out by a coroutine when the beam stops. Update stops the beam
 * when the unit or its target dies, the target changes or the game ends; interruptions and
 * celebrations also stop it.
 */
using System.Collections;
using UnityEngine;

namespace Dalvodor.Siege.Game
{

public class ManaCannonUnitVisualizer : UnitVisualizer
{
    public Vector2 beamWidthRange;

    public AudioClip beamAudioClip;
    public Vector2 beamPitchRange;

    public float beamWindDownDuration;

    private TargetedLineRenderer beamLine;
    private ParticleEmissionModifier[] emissionModifiers;
    private ParticleStartSizeModifier[] sizeModifiers;

    private Unit prevTarget;
    private bool beamEffectsActive;

    private AudioSource beamAudioSource;
    private Coroutine beamAudioWindDownCoroutine;
    private bool beamAudioWindingDown;

    public override void Init(Unit unit)
    {
        base.Init(unit);

        // The beam line and both modifier sets all come from the first attack effect.
        beamLine = attackEffects[0].GetComponentInChildren<TargetedLineRenderer>();
        emissionModifiers = attackEffects[0].GetComponentsInChildren<ParticleEmissionModifier>();
        sizeModifiers = attackEffects[0].GetComponentsInChildren<ParticleStartSizeModifier>();
    }

    public override void AttackHitTarget(int attackIndex, IUnitVisualizer otherUnit)
    {
        // Hit audio plays only on the first hit of a beam; later ticks of the same beam rely on
        // the looping sound.
        if (!beamEffectsActive)
        {
            PlayHitAudio(randomizeHitAudio ? -1 : attackIndex);
        }

        FireAttack(attackIndex, otherUnit);
    }

    public override void FireAttack(int attackIndex, IUnitVisualizer otherUnit)
    {
        if (unit.unitAttack.currentTarget == null || !unit.unitAttack.currentTarget.Alive)
        {
            // Skip if the target has died since flight time.
            return;
        }

        var scalingDamageStatModifier = unit.unitStatsModifier.damageStat as ScalingDamageStatModifier;
        // Elapsed time is measured from the first damage point, so the wind-up before it does not
        // count toward ticks.
        var currentTick = ((BaseAttack)unit.unitAttack).currentAttackElapsedMilliseconds - ((SingleAttackStatModifier)unit.unitStatsModifier.attackStat).durationUntilDamage;
        // Long division truncates, so the multiplier rises in whole ticks.
        var currentTickInterval = currentTick / ((SingleAttackStatModifier)unit.unitStatsModifier.attackStat).attackDuration;
        // The multiplier is in thousandths. For damage 100, 250 per tick, attack duration 500 and
        // 1200 ms past the damage point, the interval is 2, the multiplier 1500 and the damage
        // 150; with a max of 300 the beam sits halfway along each range.
        var damageMultiplier = 1000L + (currentTickInterval * scalingDamageStatModifier.damageMultiplierPerTick);
        var actualDamage = Mathf.Min(scalingDamageStatModifier.damage * damageMultiplier / 1000, scalingDamageStatModifier.maxDamage);
        var damagePercentOfMax = actualDamage / (float)scalingDamageStatModifier.maxDamage;

        var lineWidth = Mathf.Lerp(beamWidthRange.x, beamWidthRange.y, damagePercentOfMax);

        beamLine.overrideLineWidth = true;
        beamLine.lineWidth = lineWidth;

        for (int i = 0; i < emissionModifiers.Length; i++)
        {
            emissionModifiers[i].SetParticleEmissionRateRelative(damagePercentOfMax, true);
        }

        for (int i = 0; i < sizeModifiers.Length; i++)
        {
            sizeModifiers[i].SetParticleStartSizeRelative(damagePercentOfMax, true);
        }

        // Set up the audio source.
        if (!beamEffectsActive) {
            if (beamAudioSource == null) {
                // Get the looping source from the audio clean up component.
                // This section only runs once so we want to try to reduce this impact.
                var audioCleanUp = GetComponent<AudioCleanUp>();
                if (audioCleanUp != null && audioCleanUp.loopingSource != null) {
                    beamAudioSource = audioCleanUp.loopingSource;
                }
            }

            // A beam firing again takes its sound back from a wind-down still running.
            if (beamAudioWindDownCoroutine != null) {
                StopCoroutine(beamAudioWindDownCoroutine);
                beamAudioWindDownCoroutine = null;
                beamAudioWindingDown = false;
                // The volume is restored because the interrupted wind-down had been lowering it.
                beamAudioSource.volume = AudioManager.instance.sfxVolume;
            }

            // Skipped while the source is still playing, for example after a wind-down was
            // taken back, so the clip is not restarted.
            if (beamAudioSource != null && !beamAudioSource.isPlaying) {
                // Start the audio, which will loop.
                beamAudioSource.clip = beamAudioClip;
                beamAudioSource.volume = AudioManager.instance.sfxVolume;
                beamAudioSource.pitch = beamPitchRange.x;
                beamAudioSource.Play();
            }
        }

        if (beamAudioSource != null) {
            // Adjust the pitch based on the damage percentage.
            beamAudioSource.pitch = Mathf.Lerp(beamPitchRange.x, beamPitchRange.y, damagePercentOfMax);
        }

        base.FireAttack(attackIndex, otherUnit);

        // Set after firing, so on this call the checks above still treated it as a beam start.
        beamEffectsActive = true;
    }

    protected override void Update()
    {
        base.Update();

        // Comparing with last frame's target stops the beam on any retarget, so a new target
        // begins a fresh beam with its own hit audio and sound start.
        if (!unit.Alive || unit.unitAttack.currentTarget == null || !unit.unitAttack.currentTarget.Alive || unit.unitAttack.currentTarget != prevTarget || unit.gameSimulationContext == null || unit.gameSimulationContext.gameComplete)
        {
            StopBeamEffects();
        }

        prevTarget = unit.unitAttack.currentTarget;
    }

    public override void AttackInterrupted(int attackIndex)
    {
        StopBeamEffects();
    }

    public override void PlayCelebration(bool winner)
    {
        base.PlayCelebration(winner);
        StopBeamEffects();
    }

    private void StopBeamEffects()
    {
        beamLine.Stop(true);

        // The null check keeps a second wind-down from starting while Update keeps stopping the
        // beam every frame.
        if (beamAudioSource != null && beamAudioWindDownCoroutine == null) {
            beamAudioWindDownCoroutine = StartCoroutine(BeamAudioWindDown());
        }

        beamEffectsActive = false;
    }

    // Slows down the beam sound and lowers its volume.
    private IEnumerator BeamAudioWindDown() {
        var progress = 0f;

        // Starting from the current pitch and volume lets a beam cut off mid-charge glide down
        // from where it was.
        var startPitch = beamAudioSource.pitch;
        var startVolume = beamAudioSource.volume;

        beamAudioWindingDown = true;

        // Slowly wind down the laser over time.
        while (progress <= beamWindDownDuration)
        {
            progress += Time.deltaTime;

            var t = Mathf.Clamp01(progress / beamWindDownDuration); 

            beamAudioSource.pitch = Mathf.Lerp(startPitch, beamPitchRange.x, t);
            beamAudioSource.volume = Mathf.Lerp(startVolume, 0, t);
            
            yield return null;
        }

        // Stopping the source lets the next beam restart the clip, since a beam start only plays
        // the clip when the source is not playing.
        beamAudioSource.Stop();

        beamAudioWindingDown = false;
        beamAudioWindDownCoroutine = null;
    }
}

}
