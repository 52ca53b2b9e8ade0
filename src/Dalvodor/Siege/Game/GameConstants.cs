using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// The battle's fixed layout and numbers. The field runs from -58000 (red, player 0) to 58000
	/// (blue, player 1) along Y; player 1's layout is player 0's turned through the centre.
	/// </summary>
	public static class GameConstants
	{
		public enum UnitEffectId
		{
			Frozen,
			Petrify,
			CorruptRadius,
			Protection,
			ReverseDamage,
			ConsumeSouls
		}

		// Spatial flags: the owner's side, then the layer; an untargetable object (a unit still
		// entering play) is there physically but cannot be picked as a target.
		public const int Player0Flag = 1;
		public const int Player1Flag = 2;
		public const int GroundFlag = 4;
		public const int AirFlag = 8;
		public const int UntargetableFlag = 16;

		public static readonly Vector2Fixed redCastlePosition = new Vector2Fixed(0, -50000);
		public static readonly Vector2Fixed blueCastlePosition = new Vector2Fixed(0, 50000);
		// Player 0's towers; player 1's stand at the negated points.
		public static readonly Vector2Fixed redBackTowerPosition = new Vector2Fixed(-18000, -36000);
		public static readonly Vector2Fixed redForeTowerPosition = new Vector2Fixed(18000, -28000);

		public const long FieldHalfWidth = 30000;
		public const long FieldHalfLength = 58000;

		/// <summary>
		/// Castle spawn offsets by WavePattern, for player 0 (forward is +Y); each use of a pattern
		/// takes the next point.
		/// </summary>
		public static readonly Vector2Fixed[][] spawnPointOffsets = {
			new [] { new Vector2Fixed(0, 9000), new Vector2Fixed(-4000, 9000), new Vector2Fixed(4000, 9000) },
			new [] { new Vector2Fixed(0, 10000) },
			new [] { new Vector2Fixed(-2000, 10000), new Vector2Fixed(2000, 10000), new Vector2Fixed(0, 12500), new Vector2Fixed(-4000, 12500), new Vector2Fixed(4000, 12500) },
			new [] { new Vector2Fixed(-3000, 9000), new Vector2Fixed(3000, 9000), new Vector2Fixed(0, 9000) },
			new [] { new Vector2Fixed(-5000, 10000), new Vector2Fixed(5000, 10000) },
			new [] { new Vector2Fixed(0, 8000) },
			new [] { new Vector2Fixed(-6000, 11000), new Vector2Fixed(-3000, 11000), new Vector2Fixed(0, 11000), new Vector2Fixed(3000, 11000), new Vector2Fixed(6000, 11000) },
			new [] { new Vector2Fixed(-12000, 0), new Vector2Fixed(-6000, 0), new Vector2Fixed(0, 0), new Vector2Fixed(6000, 0), new Vector2Fixed(12000, 0) },
			new [] { new Vector2Fixed(0, 0), new Vector2Fixed(2000, 0), new Vector2Fixed(-2000, 0), new Vector2Fixed(0, 2000), new Vector2Fixed(0, -2000) }
		};

		// Pending target searches run per frame at most, oldest first.
		public const int TargetSearchesPerFrame = 16;
		// An approaching unit that gains less than this on its target in this time steps aside.
		public const long ApproachCheckMilliseconds = 1000;
		public const long MinimumApproachProgress = 500;

		public const int StartingMana = 5;
		public const int MaximumMana = 10;
		public const long MillisecondsPerMana = 2000;

		public static int SideFlag(int playerIndex)
		{
			return playerIndex == 0 ? Player0Flag : Player1Flag;
		}

		/// <summary>
		/// A target must be on a searched side and in a searched layer, and be targetable.
		/// </summary>
		public static bool DoesTargetObjectMatchSearchFlags(int targetObjectFlags, int searchFlags)
		{
			return (targetObjectFlags & UntargetableFlag) == 0 && DoesTargetObjectMatchPhysicalSearchFlags(targetObjectFlags, searchFlags);
		}

		/// <summary>
		/// Side and layer only: whether the object is physically there, targetable or not.
		/// </summary>
		public static bool DoesTargetObjectMatchPhysicalSearchFlags(int targetObjectFlags, int searchFlags)
		{
			return (targetObjectFlags & searchFlags & (Player0Flag | Player1Flag)) != 0 && (targetObjectFlags & searchFlags & (GroundFlag | AirFlag)) != 0;
		}
	}
}
