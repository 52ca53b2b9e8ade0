/*
 * Shows which weapon meshes the titan killer carries: the axe in hand, the axe on the back with a
 * knife, or only the knife. The attack callbacks update two flags, hasAxe and holdingAxe, and
 * SetAxeVisibility maps them to mesh visibility. Hide, unhide and death handling keep the weapon
 * meshes in step with the body.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class TitanKillerUnitVisualizer : UnitVisualizer
	{
		public MeshRenderer axeMeshHand;
		public MeshRenderer axeMeshBack;
		public MeshRenderer knifeMesh;

        private bool hasAxe;
		private bool holdingAxe;

		public override void Init( Unit unit )
		{
			base.Init( unit );

			// The unit starts armed, with the axe on its back.
			hasAxe = true;
			holdingAxe = false;

            SetAxeVisibility();

            // The weapons share the team renderer's material, so they take the same team colour.
            axeMeshHand.sharedMaterial = teamRenderer.sharedMaterial;
            axeMeshBack.sharedMaterial = teamRenderer.sharedMaterial;
			knifeMesh.sharedMaterial = teamRenderer.sharedMaterial;
        }

        public override void AttackStarted( int attackIndex, IUnitVisualizer otherUnit )
		{
			// Attack 2 puts the axe in hand when it starts; every other attack stows the axe on
			// the back.
			if (attackIndex == 2)
			{
                hasAxe = true;
				holdingAxe = true;
            }
			else
			{
                holdingAxe = false;
            }

			SetAxeVisibility();

            base.AttackStarted( attackIndex, otherUnit );
        }

		public override void FireAttack( int attackIndex, IUnitVisualizer otherUnit )
		{
			// Firing attack 2 leaves the unit without an axe, and firing attack 3 brings the axe
			// back into the hand.
			if (attackIndex == 2)
			{
                hasAxe = false;
                holdingAxe = false;
            }
			else if (attackIndex == 3)
			{
                hasAxe = true;
				holdingAxe = true;
            }

			SetAxeVisibility();
            
            base.FireAttack( attackIndex, otherUnit );
        }

        public override void AttackInterrupted( int attackIndex )
		{
			base.AttackInterrupted( attackIndex );
            
            // Only the flag changes here; the meshes keep their current state until
            // SetAxeVisibility next runs.
            holdingAxe = false;
        }

		void SetAxeVisibility()
		{
			if (hasAxe)
			{
				if (holdingAxe)
				{
					axeMeshHand.enabled = true;
					axeMeshBack.enabled = false;
					knifeMesh.enabled = false;
				}
				else
				{
					axeMeshHand.enabled = false;
					axeMeshBack.enabled = true;
					knifeMesh.enabled = true;
				}
			}
			else
			{
				axeMeshHand.enabled = false;
				axeMeshBack.enabled = false;
				knifeMesh.enabled = true;
			}
		}

		public override void HideUnit()
		{
			base.HideUnit();

			axeMeshHand.enabled = false;
			axeMeshBack.enabled = false;
			knifeMesh.enabled = false;
		}

		public override void UnhideUnit()
		{
			base.UnhideUnit();

			SetAxeVisibility();
		}

		public override void RunDeathSequence()
		{
			// The weapons fade for as long as the body does. With a sinkDelay of 2, a
			// deathAnimMultiplier of 2 and a sinkDuration of 1, that is 2 s, plus any death-audio
			// wait added below.
			float deathDuration = (sinkDelay/deathAnimMultiplier + sinkDuration);
			var audioCleanup = this.GetComponent<AudioCleanUp>();
			if (audioCleanup != null && audioCleanup.shouldIgnoreDestruction && onDeathAudioClips.Length > 0 && onDeathAudioClips[0] != null && sinkTransform != this.transform) {
				deathDuration += Mathf.Max(onDeathAudioClips[0].length - sinkDuration, 0);
			}

            // Reading .material gives each weapon its own copy, so the shader and color change
            // leaves the shared team material untouched; each copy is destroyed when the death
            // ends.
            axeMeshHand.material.shader = Shader.Find("Custom/Unlit-Alpha");
			axeMeshHand.material.SetColor(colorHash, deathColor);
			Destroy(axeMeshHand.material,deathDuration);
            
            axeMeshBack.material.shader = Shader.Find("Custom/Unlit-Alpha");
			axeMeshBack.material.SetColor(colorHash, deathColor);
			Destroy(axeMeshBack.material,deathDuration);
            
			knifeMesh.material.shader = Shader.Find("Custom/Unlit-Alpha");
			knifeMesh.material.SetColor(colorHash, deathColor);
			Destroy(knifeMesh.material,deathDuration);
			
			base.RunDeathSequence();
		}
	}
}
