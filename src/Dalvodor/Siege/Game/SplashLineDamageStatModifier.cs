/*
 * Wraps the line length and width of a SplashLineDamageStat in separate LongModifiers, alongside
 * the base damage modifiers.
 */
namespace Dalvodor.Siege.Game
{
	public class SplashLineDamageStatModifier : DamageStatModifier
	{
		public LongModifier lineLength;
		public LongModifier lineWidth;
		
		public SplashLineDamageStatModifier(SplashLineDamageStat stat) : base(stat)
		{
			lineLength = new LongModifier(stat.lineLength);
			lineWidth = new LongModifier(stat.lineWidth);
		}
	}
}
