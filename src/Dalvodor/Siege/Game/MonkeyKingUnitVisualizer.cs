using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// The monkey king's look; its animation events (MonkeyKingAnimationEventHandler) start and stop
	/// its cloud, play its slash and stretch its staff out to the target while stretchStaff is set.
	/// </summary>
	public class MonkeyKingUnitVisualizer : UnitVisualizer
	{
		public ParticleSystem cloudEffect;
		public ParticleSystem slashEffect;
		public Transform staff;
		public float staffLength = 1f;

		[System.NonSerialized] public bool stretchStaff;

		public void StartCloudEffect()
		{
			cloudEffect.Play();
		}

		public void StopCloudEffect()
		{
			cloudEffect.Stop();
		}

		public void PlaySlashEffect()
		{
			slashEffect.Play();
		}

		void LateUpdate()
		{
			Unit target = unit != null && unit.unitAttack != null ? unit.unitAttack.currentTarget : null;
			float reach = stretchStaff && target != null ? (target.Position - unit.Position).Length / 1000f / staffLength : 1f;
			staff.localScale = new Vector3(1f, 1f, Mathf.Max(1f, reach));
		}
	}
}
