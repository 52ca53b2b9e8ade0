/*
 * Applies team-specific visuals to a UnitVisualizer: a material, damage and death colours, and
 * effect sets, all chosen by teamSide. The colours come from whichever of two factory components
 * sits on the GameCoordinator's factory object, with fixed fallbacks when neither does. teamSide
 * is used directly as an array index, while the windup and attack sets pick red for 0 and blue for
 * any other value.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{

    public class UnitTeamColor : MonoBehaviour
    {
        public Material[] teamMaterial;
        public EffectPlayer[] redWindupEffects;
        public EffectPlayer[] blueWindupEffects;
        public EffectPlayer[] redAttackEffects;
        public EffectPlayer[] blueAttackEffects;
        public ParticleSystem[] unitEffect;
        public ParticleSystem[] spawnEffect;
        public ParticleSystem[] deathEffect;

        public void SetTeamColor(UnitVisualizer unitV, int teamSide)
        {
            // The team renderer is optional; without one the material step is skipped.
            if (null != unitV.teamRenderer)
            {
                unitV.teamRenderer.sharedMaterial = teamMaterial[teamSide];
            }

            // This factory type is checked first; the resource-loading type is tried only when it
            // is absent.
            UnitVisualizerFactory factory = GameCoordinator.instance.unitVisualizerFactory.GetComponent<UnitVisualizerFactory>();
            if (factory != null)
            {
                unitV.damageColor = factory.damageColor[teamSide];
                unitV.deathColor = factory.deathColor;
            }
            else
            {
                ResourceLoadingUnitVisualizerFactory resourceLoadingFactory = GameCoordinator.instance.unitVisualizerFactory.GetComponent<ResourceLoadingUnitVisualizerFactory>();
                if(resourceLoadingFactory != null)
                {
                    unitV.damageColor = resourceLoadingFactory.damageColor[teamSide];
                    unitV.deathColor = resourceLoadingFactory.deathColor;
                }
                else
                {
                    // These are the fallback colours when neither factory is present; the death
                    // colour is a translucent dark grey.
                    unitV.damageColor = Color.black;
                    unitV.deathColor = new Color(0.25f, 0.25f, 0.25f, 0.6f);
                }
            }

            // Both arrays must be non-empty, or the visualizer keeps its existing effects.
            if(redWindupEffects.Length > 0 && blueWindupEffects.Length > 0)
            {
                unitV.attackWindupEffects = (teamSide == 0) ? redWindupEffects : blueWindupEffects;
            }

            if(redAttackEffects.Length > 0 && blueAttackEffects.Length > 0)
            {
                unitV.attackEffects = (teamSide == 0) ? redAttackEffects : blueAttackEffects;
            }

            // More than one entry is required so that index 0 and index 1 both exist; a
            // single-entry array leaves the visualizer's effect unchanged.
            if (unitEffect.Length > 1)
            {
                unitV.unitEffect = unitEffect[teamSide];
            }

            if (spawnEffect.Length > 1)
            {
                unitV.spawnEffect = spawnEffect[teamSide];
            }

            if (deathEffect.Length > 1)
            {
                unitV.deathEffect = deathEffect[teamSide];
            }
        }
    }

}
