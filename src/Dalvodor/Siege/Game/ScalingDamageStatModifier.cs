/*
 * Gives each of the four scaling-damage values of a ScalingDamageStat its own LongModifier,
 * created after the DamageStatModifier base constructor has run with the same stat.
 */
namespace Dalvodor.Siege.Game
{
	public class ScalingDamageStatModifier : DamageStatModifier
	{
		public LongModifier maxDamage;
		public LongModifier maxDamageVsTitan;
		public LongModifier maxDamageVsBuilding;
		public LongModifier damageMultiplierPerTick;

		public ScalingDamageStatModifier(ScalingDamageStat stat) : base(stat)
		{
			maxDamage = new LongModifier(stat.maxDamage);
			maxDamageVsTitan = new LongModifier(stat.maxDamageVsTitan);
			maxDamageVsBuilding = new LongModifier(stat.maxDamageVsBuilding);
			damageMultiplierPerTick = new LongModifier(stat.damageMultiplierPerTick);
		}
	}
}
