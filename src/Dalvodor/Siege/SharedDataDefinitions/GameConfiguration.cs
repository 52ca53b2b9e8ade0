/*
 * Three configurations; STABLE and PRODUCTION follow DEV as 1 and 2.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
	public enum GameConfiguration
	{
		DEV = 0,
		STABLE,
		PRODUCTION
	}
}
