/*
 * Shows souls being drawn into a unit and the burst played as each one arrives. Init takes the
 * soul list from the unit's HarbingerSpawnAndDieEffect, or else from its SoulDrainRadiusEffect,
 * and tints the arrival effects for the team. UpdateEffect spawns a ConsumableSoulVisualizer when
 * a soul is added. Update then moves each soul toward soulTarget. On arrival it consumes the soul
 * and sizes the burst by its remaining mana; if the soul's mana reaches zero first, it kills the
 * soul. RemoveEffect kills any souls still in flight.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class ConsumeSoulsEffectVisualizer : UnitEffectVisualizerTeamColor
    {
        public ConsumableSoulVisualizer soulVisualizerPrefab;
        public Transform soulTarget;
        /// <summary>
        /// Local height range for soulTarget, chosen by the obelisk's rise value.
        /// </summary>
        public Vector2 soulTargetYRange;

        public ParticleSystem consumeEffect;
        public Color[] consumeEffectColors;
        public Vector2 consumeSizeRange;

        public ParticleSystem shockwave;
        public Color[] shockwaveColors;
        public Vector2 shockwaveSizeRange;

        public ParticleSystem flare;
        public Color[] flareColors;
        public Vector2 flareSizeRange;

        public ParticleSystem embers;
        public Color[] emberColors;
        public Vector2 emberCountRange;
        public Vector2 emberMaxSpeedRange;

        private int teamIndex;

        private List<ConsumableSoulVisualizer> soulVisualizers = new List<ConsumableSoulVisualizer>();
        /// <summary>
        /// Souls that finish this frame; they are removed after the loop so the list is not changed
        /// while it is being indexed.
        /// </summary>
        private List<ConsumableSoulVisualizer> soulVisualizersToRemove = new List<ConsumableSoulVisualizer>();

        private List<ConsumableSoul> activeSouls;

        private HarbingerSpawnAndDieEffect spawnEffect;
        private SoulDrainRadiusEffect soulDrainEffect;

        private UnitVisualizer unitVis;

        public override void Init(Unit unit)
        {
            // Any team material index other than 0 maps to 1, the second entry of every colour
            // array here.
            teamIndex = GameCoordinator.instance.teamMaterialIndex[unit.playerIndex] == 0 ? 0 : 1;

            unitVis = unit.unitVisualizer as UnitVisualizer;

            spawnEffect = unit.GetUnitEffect<HarbingerSpawnAndDieEffect>();
            soulDrainEffect = unit.GetUnitEffect<SoulDrainRadiusEffect>();
            
            // The spawn effect wins if the unit has both effects; with neither, activeSouls stays
            // null.
            if (spawnEffect != null)
            {
                activeSouls = spawnEffect.activeSouls;
            }
            else if (soulDrainEffect != null)
            {
                activeSouls = soulDrainEffect.activeSouls;
            }

            var consumeMain = consumeEffect.main;
            consumeMain.startColor = consumeEffectColors[teamIndex];

            var shockwaveMain = shockwave.main;
            shockwaveMain.startColor = shockwaveColors[teamIndex];

            var flareMain = flare.main;
            flareMain.startColor = flareColors[teamIndex];

            var embersMain = embers.main;
            embersMain.startColor = emberColors[teamIndex];
            
            base.Init(unit);
        }

        public override void RemoveEffect()
        {
            for (var i = 0; i < soulVisualizers.Count; i++)
            {
                // Souls that were already consumed ignore this, because KillSoul returns early
                // once either flag is set.
                soulVisualizers[i].KillSoul();
            }
            
            base.RemoveEffect();
        }
        
        public override void UpdateEffect(Unit unit, long accumulatedMilliseconds)
        {
            base.UpdateEffect(unit, accumulatedMilliseconds);

            // -1 is taken as the signal that a soul was just added; its data is read from the last
            // entry of activeSouls, so the newest soul must be at the end.
            if (accumulatedMilliseconds == -1)
            {
                var soulVis = Instantiate(soulVisualizerPrefab, transform.position, transform.rotation);
                soulVis.Init(teamIndex, activeSouls[activeSouls.Count - 1], soulTarget);
                soulVisualizers.Add(soulVis);
            }
        }
        
        private void Update()
        {
            var dt = Time.deltaTime;

            // keep effects pointed in the right direction
            if (playOnAdd.Length > 0)
            {
                for (var i = 0; i < playOnAdd.Length; i++)
                {
                    // Holds these effects at world-identity rotation so they do not turn with the
                    // unit.
                    playOnAdd[i].transform.rotation = Quaternion.identity;
                }
            }

            // move target up with the HarbingerObeliskUnitVisualizer
            if (spawnEffect != null)
            {
                // The cast assumes that a unit with the spawn effect uses
                // HarbingerObeliskUnitVisualizer; as the obelisk's rise value goes from 0 to 1,
                // the target moves from soulTargetYRange.x to .y.
                var riseValue = (unitVis as HarbingerObeliskUnitVisualizer).obeliskRiseValue;
                soulTarget.localPosition = new Vector3(0f, Mathf.Lerp(soulTargetYRange.x, soulTargetYRange.y, riseValue), 0f);
            }

            soulVisualizersToRemove.Clear();
            for (var i = 0; i < soulVisualizers.Count; i++)
            {
                // Passes the target's world height every frame, so souls follow it while it rises.
                soulVisualizers[i].UpdateSoulPosition(dt, soulTarget.position.y);
                if (soulVisualizers[i].moveTimeRemaining <= 0f)
                {
                    // the soul has reached the target, play the effects based on its remaining mana value
                    var manaValuePercent = soulVisualizers[i].manaValuePercent;

                    // consume effect
                    var consumeEffectMain = consumeEffect.main;
                    // Uses the percent from the soul's last decay update, because UpdateSoulDecay
                    // is not run on the arrival frame. With consumeSizeRange 1..3 and half the
                    // mana left, the burst is size 2; the shockwave, the flare and the ember speed
                    // and count scale the same way.
                    consumeEffectMain.startSize = Mathf.Lerp(consumeSizeRange.x, consumeSizeRange.y, manaValuePercent);
                    
                    // shockwave effect
                    var shockwaveMain = shockwave.main;
                    shockwaveMain.startSize = Mathf.Lerp(shockwaveSizeRange.x, shockwaveSizeRange.y, manaValuePercent);

                    // flare effect
                    var flareMain = flare.main;
                    flareMain.startSize = Mathf.Lerp(flareSizeRange.x, flareSizeRange.y, manaValuePercent);

                    // embers effect
                    var embersMain = embers.main;
                    var maxSpeed = Mathf.Lerp(emberMaxSpeedRange.x, emberMaxSpeedRange.y, manaValuePercent);
                    // Ember start speed is random between a fixed 2 and the lerped maximum.
                    embersMain.startSpeed = new ParticleSystem.MinMaxCurve(2f, maxSpeed);
                    
                    var embersEmission = embers.emission;
                    var emberCount = Mathf.Lerp(emberCountRange.x, emberCountRange.y, manaValuePercent);
                    // Replaces burst slot 0 with one that fires almost at once and carries the
                    // lerped ember count.
                    var emberBurst = new ParticleSystem.Burst(0.001f, emberCount);
                    embersEmission.SetBurst(0, emberBurst);

                    consumeEffect.Play();

                    if (unitVis != null)
                    {
                        unitVis.PlayHitAudio();
                    }

                    // Detaches the soul and lets its shine fade before it is destroyed.
                    soulVisualizers[i].ConsumeSoul();
                    soulVisualizersToRemove.Add(soulVisualizers[i]);
                }
                else
                {
                    // Decay runs only while the soul is in flight, which keeps manaValuePercent
                    // current for the arrival burst.
                    soulVisualizers[i].UpdateSoulDecay();
                    
                    // A soul drained to zero before it arrives is killed, which plays its kill
                    // effect instead of the burst.
                    if (soulVisualizers[i].GetManaValue() <= 0)
                    {
                        soulVisualizers[i].KillSoul();
                        soulVisualizersToRemove.Add(soulVisualizers[i]);
                    }
                }
            }
            
            foreach (var toRemove in soulVisualizersToRemove)
            {
                soulVisualizers.Remove(toRemove);
            }
        }
    }
}
