using System.Collections.Generic;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// A played card in battle; the card classes below come with the card work (their behaviour is
	/// not written yet).
	/// </summary>
	public class Spell
	{
	}

	public class HealingRaySpell : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, HealingRayCardStat cardStat)
		{
		}
	}

	public class FireballCard : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, FireballCardStat cardStat)
		{
		}
	}

	public class HasteCard : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, HasteCardStat cardStat)
		{
		}
	}

	public class ColdsnapCard : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, ColdsnapCardStat cardStat)
		{
		}
	}

	public class ArcaneAegisCard : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, ArcaneAegisCardStat cardStat)
		{
		}
	}

	public class ChainLightningCard : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, ChainLightningCardStat cardStat)
		{
		}
	}

	public class TidalWaveCard : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, TidalWaveCardStat cardStat)
		{
		}
	}

	public class SludgeCard : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, SludgeCardStat cardStat)
		{
		}
	}

	public class ShieldBreakCard : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, ShieldBreakCardStat cardStat)
		{
		}
	}

	public class HoldTheLineCard : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, HoldTheLineCardStat cardStat)
		{
		}
	}

	public class ReinforceCard : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, ReinforceCardStat cardStat)
		{
		}
	}

	public class EnrageCard : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, EnrageCardStat cardStat)
		{
		}
	}

	public class GrowCard : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, GrowCardStat cardStat)
		{
		}
	}

	public class RecallCard : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, RecallCardStat cardStat)
		{
		}
	}

	public class ArrowStormCard : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, ArrowStormCardStat cardStat)
		{
		}
	}

	public class GravityWellCard : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, GravityWellCardStat cardStat)
		{
		}
	}

	public class WispCard : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, WispCardStat cardStat)
		{
		}
	}

	public class SpawnMultiUnitsCard : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, SpawnMultiUnitsCardStat cardStat)
		{
		}
	}

	public class WallCard : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, WallCardStat cardStat)
		{
		}
	}

	public class FireStormCard : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, FireStormCardStat cardStat)
		{
		}
	}

	public class BlizzardCard : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, BlizzardCardStat cardStat)
		{
		}
	}

	public class HealingCircleCard : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, HealingCircleCardStat cardStat)
		{
		}
	}

	public class BoulderCard : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, BoulderCardStat cardStat)
		{
		}
	}

	public class UnsummonCard : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, RadiusSpellCardStat cardStat)
		{
		}
	}

	public class PortalCard : Spell
	{
		public Vector2Fixed position;

		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, PortalCardStat cardStat)
		{
		}

		public void AddSpawnedUnit(Unit unit)
		{
		}

		public void RemovePortal()
		{
		}
	}

	public class ProtectionCard : Spell
	{
		public long currentRadius;

		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, ProtectionCardStat cardStat)
		{
		}
	}

	public class ContagionCard : Spell
	{
		public CardStat cardStats;
		public ISpellVisualizer visualization;
		public List<UnitInfection> infectionsToRemove = new List<UnitInfection>();

		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, ContagionCardStat cardStat)
		{
		}

		public void SpreadContagion(Vector2Fixed position, long radius, bool shouldTriggerInitialTick)
		{
		}
	}
}
