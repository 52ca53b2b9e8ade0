/*
 * Placeholder unit view. Init sizes the object to the unit's radius and picks team materials.
 * Update then copies the unit's position and rotation each frame, colors the attack and movement
 * indicators by phase, and creates and places a health bar once the gameplay UI exists. Damage
 * swaps in a flash material for 0.3 s, attacks swing an optional sword, and death stops updates
 * and destroys the object after one second. Init must run before the first Update, because Update
 * reads unit, unitAttack and unitMovement.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

using Dalvodor.Siege.SharedDataDefinitions;

using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class MockUnitVisualizer : MonoBehaviour, IUnitAttackVisualizer, IUnitMovementVisualizer, IUnitVisualizer
    {
        public Material[] teamMaterial;
        public Renderer teamRenderer;
		public Material damageFlashMaterial;

        public Unit unit;

        public Transform sword;

        public bool showsHealthBar;

        public Slider HealthBar { get; set; }
		public float healthBarScale;

        public SpriteRenderer attackStatusIndicator;
        public SpriteRenderer moveStatusIndicator;

        public TextMesh priorityText;

		public Material[] minimapTeamMaterial;
		public Renderer minimapColorRenderer;

        IUnitAttack unitAttack;
		IUnitMovement unitMovement;

        /// <summary>
        /// Player index stored by Init; used to restore the team material after a damage flash.
        /// </summary>
        int pIndex;
		/// <summary>
		/// Realtime at which the current damage flash ends.
		/// </summary>
		float damageFlashEndTime;
        /// <summary>
        /// Degrees of sword swing left; AnimateAttack turns 10 per frame.
        /// </summary>
        float attackDegressLeft;
		/// <summary>
		/// Set by HandleDeath so Update stops touching the unit during the one-second destroy
		/// delay.
		/// </summary>
		bool isDead;

		
        public void Init(Unit unit)
        {
            this.unit = unit;
			isDead = false;
            // spRadius is in thousandths: a radius of 500 gives a diameter of 1.0 on X and Z,
            // while Y keeps its prefab scale.
            transform.localScale = new Vector3((2 * unit.spRadius) / 1000.0f, transform.localScale.y, (2 * unit.spRadius) / 1000.0f);
            // teamMaterialIndex maps the player to a material slot, so both material arrays must
            // cover every slot it returns.
            teamRenderer.sharedMaterial = teamMaterial[GameCoordinator.instance.teamMaterialIndex[unit.playerIndex]];
			if(null != minimapColorRenderer)
			{
				minimapColorRenderer.sharedMaterial = minimapTeamMaterial[GameCoordinator.instance.teamMaterialIndex[unit.playerIndex]];
			}
            pIndex = unit.playerIndex;
            unitAttack = unit.unitAttack;
			unitMovement = unit.unitMovement;

            if (sword != null)
            {
                sword.gameObject.SetActive(false);
            }
        }

        void CreateHealthBar()
        {

            if (showsHealthBar)
            {
                HealthBar = MockHealthBarUI.instance.CreateHealthBar();
                // The bar's first child is mirrored on X when the local player is not player 0.
                // currentLifeFraction is in thousandths: 750 fills the bar to 0.75.
                HealthBar.transform.GetChild(0).localScale = new Vector3(healthBarScale * (unit.gameSimulationContext.networkMessenger.localPlayerIndex == 0 ? 1 : -1), healthBarScale, 0);
                HealthBar.value = unit.unitLife.currentLifeFraction / 1000.0f;
            }
        }

        void Update()
        {
			if(isDead)
			{
				return;
			}
			
            if (attackStatusIndicator != null)
            {
                // Any phase not listed shows yellow.
                switch (unitAttack.currentAttackPhase)
                {
                    case AttackPhase.ApproachingTarget:
                        attackStatusIndicator.color = new Color(1, 0.5f, 0);
                        break;
                    case AttackPhase.StartingAttack:
                        attackStatusIndicator.color = Color.green;
                        break;

                    case AttackPhase.FinishingAttack:
                        attackStatusIndicator.color = Color.red;
                        break;

                    default:
                        attackStatusIndicator.color = Color.yellow;
                        break;
                }
            }
            if (moveStatusIndicator != null)
            {
                // States not listed keep the last color.
                switch (unitMovement.MovementState)
                {
                    case MovementState.Idle:
                        moveStatusIndicator.color = Color.red;
                        break;
                    case MovementState.ForcedMovement:
                        moveStatusIndicator.color = Color.yellow;
                        break;

                    case MovementState.FollowingAttackOrders:
                        moveStatusIndicator.color = Color.green;
                        break;
                }
            }

            transform.position = unit.Position.ToVector3();
            // Rotation is in thousandths of a degree: 90000 gives a yaw of 90°.
            transform.eulerAngles = new Vector3(0,unit.Rotation/1000.0f,0);
			
			if(unit.unitAttack.currentTarget != null)
			{
				Debug.DrawLine(transform.position,unit.unitAttack.currentTarget.Position.ToVector3(), Color.red);
			}

            // The bar is created lazily, only once GameCoordinator has a gameUI, and this is
            // retried every frame until then.
            if (HealthBar == null && showsHealthBar)
            {
                GameplayUI gameplayUI = GameCoordinator.instance.gameUI;
                if(gameplayUI != null)
				{
					CreateHealthBar();
				}
            }
			
            if (HealthBar != null)
            {
                MockHealthBarUI.instance.UpdateHealthBarPos(unit, transform.position, HealthBar);
            }

            UpdateMinimapData();

            if(null != priorityText) priorityText.text = unit.GetAvoidancePriority().ToString();
        }

        public void HandleDamage()
        {
			// The flash material is set on every hit, but only a hit after the last flash ended
			// starts a new timer and coroutine. Hits during a flash neither extend it nor start a
			// second restore.
			teamRenderer.sharedMaterial = damageFlashMaterial;
			if(damageFlashEndTime > Time.realtimeSinceStartup)
			{
				return;
			}
			damageFlashEndTime = Time.realtimeSinceStartup + 0.3f;
			StartCoroutine(EndDamageFlash());
        }

        public void HandleDeath()
        {
			isDead = true;
			if (HealthBar != null)
            {
				Destroy(HealthBar.gameObject);
			}
            // Destroyed after 1 s; isDead keeps Update idle in the meantime.
            Destroy(gameObject, 1);
        }

        // Unspawned, it leaves as a dead unit's look does.
        public void HandleUnspawn() { HandleDeath(); }

        public void HandleHealthChange()
        {
            if (HealthBar != null)
            {
                HealthBar.value = unit.unitLife.currentLifeFraction / 1000.0f;
            }
        }

        private void UpdateMinimapData()
        {
        }

		IEnumerator EndDamageFlash()
		{
			while(damageFlashEndTime > Time.realtimeSinceStartup)
			{
				yield return null;
			}
			// Restores the material chosen in Init, using the stored player index.
			teamRenderer.sharedMaterial = teamMaterial[GameCoordinator.instance.teamMaterialIndex[pIndex]];
		}
		
        public virtual void AttackStarted(int attackIndex, IUnitVisualizer otherUnit)
        {
            if (sword != null)
            {
                // 80 degrees at 10 per frame gives an 8-frame swing from local yaw 40° to -40°.
                attackDegressLeft = 80;
                sword.localEulerAngles = new Vector3(0, 40, 0);
                sword.gameObject.SetActive(true);
                // An attack during a swing resets the angle and budget, and both coroutines then
                // rotate and subtract, so that swing runs twice as fast.
                StartCoroutine(AnimateAttack());
            }
        }

        IEnumerator AnimateAttack()
        {
            while(attackDegressLeft > 0)
            {
                sword.transform.Rotate(new Vector3(0, -10, 0));
                attackDegressLeft -= 10;
                yield return null;
            }
            sword.gameObject.SetActive(false);
        }

        public virtual void AttackHitTarget(int attackIndex, IUnitVisualizer otherUnit) { }

        public void AttackKilledEnemy(IUnitVisualizer otherUnit) { }

        /// <summary>
        /// Hides the sword at once; a running AnimateAttack keeps turning the hidden sword until
        /// its budget runs out.
        /// </summary>
        public virtual void AttackInterrupted(int attackIndex)
        {
            if (sword != null)
            {
                sword.gameObject.SetActive(false);
            }
        }

        public void AnimateIdle()
        {

        }

        public void AnimateRun()
        {

        }

        public void HandleForcedMovement(long duration)
        {
        }

		public void HandleAttackSpeedChange(long multiplier)
		{
		}

		public void ApplyVisualizerKnockback(Vector2Fixed direction, int knockbackDuration, int knockbackSpeed)
		{
			
		}
          
		public void PlayCelebration(bool winner)
		{

		}    

		public void SetAnimationMode(int mode) { }
	}
}
