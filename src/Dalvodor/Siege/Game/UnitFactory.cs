using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Dalvodor.Siege;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.AvoidanceSystem;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Lockstep.Simulation;

namespace Dalvodor.Siege.Game {
	
	/// <summary>
	/// Builds per-player unit stats and simulation units. Each player's list holds at most one
	/// stats entry per unit id, and lookups throw when a player has no entry for the id.
	/// </summary>
	public class UnitFactory {	
		private int nextUnitIndexNumber;
		
		private GameSimulationContext gameSimulationContext;
		
		private List<UnitStats>[] playerUnitStats;
		
		private HashSet<int> requiredUnitVisualizers = new HashSet<int>();

		/// <summary>
		/// Both arrays are indexed by spawn pattern, not by player, so the two players share one
		/// cycle position and one timestamp per pattern.
		/// </summary>
		private int[] currentSpawnCycleIndexes;
		private long[] lastSpawnCycleUseTimestamps;
		
		private PortalCard[] unitSpawnPortals;

		public System.Action<Unit> OnUnitSpawned;

		//initialize factory with player stats
		public void Initialize(GameSimulationContext gameSimulationContext) {
			// The context must be set first, because AddUnitStat reads the ruleset through it.
			this.gameSimulationContext = gameSimulationContext;
			//preload the resources for ALL units owned by players
			MarkUnitRequired(gameSimulationContext.ruleset.MatchRuleset.CastleUnit);
			MarkUnitRequired(gameSimulationContext.ruleset.MatchRuleset.TowerUnit);
			// Only two players are supported: both player indexes run 0 to 1 and every per-player
			// array has length 2.
			playerUnitStats = new List<UnitStats>[2];
			for (int i = 0; i < 2; i++) {
				playerUnitStats[i] = new List<UnitStats>();
				AddUnitStat(gameSimulationContext.ruleset.MatchRuleset.CastleUnit, i, gameSimulationContext.playerProfiles[i].Level, 0);
				AddUnitStat(gameSimulationContext.ruleset.MatchRuleset.TowerUnit, i, gameSimulationContext.playerProfiles[i].Level, 0);
			}
			
			currentSpawnCycleIndexes = new int[GameConstants.spawnPointOffsets.Length];
			lastSpawnCycleUseTimestamps = new long[GameConstants.spawnPointOffsets.Length];
			
			unitSpawnPortals = new PortalCard[2];
		}
		
		/// <summary>
		/// Duplicate ids are ignored by the set, so each visual loads once however often it is
		/// marked.
		/// </summary>
		public void MarkUnitRequired(int unitId) {
			requiredUnitVisualizers.Add(unitId);
		}
		
		//notify unit visualizer factory of units we need preloaded
		public void LoadRequiredUnits() {
			// Call after all stats are added, since GenerateUnitStats keeps marking spawned unit
			// ids as required.
			foreach (var unitId in requiredUnitVisualizers) {
				gameSimulationContext.unitVisualizerFactory.LoadUnitResources(unitId);
			}
		}
		
		//add new unit stat module for the player, overriding any existing stat
		public void AddUnitStat(int unitId, int playerIndex, int level, int milliManaPerUnit) {
			UnitStats unitStats = new UnitStats();
			unitStats.unitId = unitId;
			unitStats.playerIndex = playerIndex;
			unitStats.level = level;

			GenerateUnitStats(unitStats, milliManaPerUnit);
			
			// Any existing entry for this unit id is dropped first, so the newest level and mana
			// value win.
			playerUnitStats[playerIndex].RemoveAll((stat) => stat.unitId == unitId);
			playerUnitStats[playerIndex].Add(unitStats);

			if (unitStats.spawnStat != null) {
				// Spawned-unit stats are built fresh and kept only on the spawn stat, never in the
				// player's list. GetUnitStats will therefore not find them.
				unitStats.spawnStat.spawnedUnitStats = GetUnitStatForSpawn(unitStats.spawnStat.spawnUnitId,
					playerIndex,
					unitStats.spawnStat.spawnedUnitLevel,
					unitStats.spawnStat.spawnMilliManaPerUnit);
			}
		}

		/// <summary>
		/// The recursion ends only when a spawned unit has no spawn stat. A rule chain that spawns
		/// itself would never end.
		/// </summary>
		public UnitStats GetUnitStatForSpawn(int unitId, int playerIndex, int unitLevel, int milliManaPerUnit) {
			UnitStats unitStats = new UnitStats();
			unitStats.unitId = unitId;
			unitStats.playerIndex = playerIndex;
			unitStats.level = unitLevel;
			
			GenerateUnitStats(unitStats, milliManaPerUnit);

			if (unitStats.spawnStat != null) {
				unitStats.spawnStat.spawnedUnitStats = GetUnitStatForSpawn(unitStats.spawnStat.spawnUnitId,
					playerIndex,
					unitStats.spawnStat.spawnedUnitLevel,
					unitStats.spawnStat.spawnMilliManaPerUnit);			
			}
			
			return unitStats;
		}

		public UnitStats GetUnitStatForTutorial(int unitId, int playerIndex)
		{
			return GetUnitStats(unitId, playerIndex);
		}

		//generate unit stats from config
		private void GenerateUnitStats(UnitStats unitStats, int milliManaValue) {
			var unitRule = gameSimulationContext.ruleset.GetUnitRule(unitStats.unitId);
			// Zero means the rule spawns nothing, so no visual is marked for it.
			if (unitRule.SpawnsUnit != 0) {
				requiredUnitVisualizers.Add(unitRule.SpawnsUnit);
			}
			
			UnitBuilder.CreateUnitLifeStat(unitStats, unitRule, milliManaValue);
			UnitBuilder.CreateUnitTargetStat(unitStats, unitRule);
			UnitBuilder.CreateUnitMoveStat(unitStats, unitRule);
			UnitBuilder.CreateUnitAttackStat(unitStats, unitRule);
			UnitBuilder.CreateUnitDamageStat(unitStats, unitRule);
			UnitBuilder.CreateUnitFaceStat(unitStats, unitRule);
			UnitBuilder.CreateUnitDeathStat(unitStats, unitRule);
			UnitBuilder.CreateUnitSpawnStat(unitStats, unitRule);
			UnitBuilder.CreateUnitSpecialStat(unitStats, unitRule);
		}

		//gets the player's unit stats for a given unit, throws if none exists
		public UnitStats GetUnitStats(int unitIdentifier, int playerIndex) {			
			//iterate through if we have this unit type
			int statsCount = playerUnitStats[playerIndex].Count;
			for (int i = 0; i < statsCount; i++) {
				UnitStats unitStats = playerUnitStats[playerIndex][i];
				if (unitStats.unitId == unitIdentifier) {
					return unitStats;
				}
			}
			
			//attempt to fetch stats for a unit type we don't have
			throw new System.InvalidOperationException(string.Format("Player {0} does not have stats for unit Id: {1}", playerIndex, unitIdentifier));
		}

		//use for casting
		public Unit SpawnUnitOnField(int playerIndex, int unitIdentifier, Vector2Fixed spawnPosition) {
			//fetch stats for this unit
			UnitStats unitStats = GetUnitStats(unitIdentifier, playerIndex);
			
			//constrain spawn point to not overlap other units
			spawnPosition = RestrictSpawnPosition( playerIndex, spawnPosition, unitStats.spatialStat.unitRadius );
			// This walks every simulant once, in order. A unit on the exact spot moves the
			// position 1 fixed unit along X, so one nudge can land on a unit that was already
			// checked.
			gameSimulationContext.lockstepSimulation.Process(
				delegate(ILockstepSimulant simulant) {
					//get a unit
					Unit unit = simulant as Unit;
					if (unit != null) {
						if (unit.Position == spawnPosition)
						{
							spawnPosition += new Vector2Fixed(1, 0);
						}
					}
				}
			);

			//spawn the unit
			Unit newUnit = CreateUnit(unitIdentifier, playerIndex, spawnPosition);
			// SpawnUnitOnField and SpawnUnitOnFullField both apply the entering-play delay.
			// SpawnUnitsAtCastle does not.
			newUnit.SetEnteringPlayDelay();
			return newUnit;
		}

		//use for casting
		public Unit SpawnUnitOnField(int playerIndex, UnitStats unitStats, Vector2Fixed spawnPosition) {
			//constrain spawn point to not overlap other units
 			spawnPosition = RestrictSpawnPositionFullField(playerIndex, spawnPosition);
            gameSimulationContext.lockstepSimulation.Process(
                delegate( ILockstepSimulant simulant ) {
                    //get a unit
                    Unit unit = simulant as Unit;
                    if( unit != null ) {
                        if( unit.Position == spawnPosition ) {
                            spawnPosition += new Vector2Fixed( 1, 0 );
                        }
                    }
                }
            );

			//spawn the unit
			Unit newUnit = CreateUnit(unitStats, playerIndex, spawnPosition);
			newUnit.SetEnteringPlayDelay();
			return newUnit;
		}
		public Unit SpawnUnitOnField(int playerIndex, UnitStats unitStats, Vector2Fixed spawnPosition, long spawnRotation) {
			//constrain spawn point to not overlap other units
			spawnPosition = RestrictSpawnPositionFullField(playerIndex, spawnPosition);
            gameSimulationContext.lockstepSimulation.Process(
                delegate( ILockstepSimulant simulant ) {
                    //get a unit
                    Unit unit = simulant as Unit;
                    if( unit != null ) {
                        if( unit.Position == spawnPosition ) {
                            spawnPosition += new Vector2Fixed( 1, 0 );
                        }
                    }
                }
            );

			//spawn the unit
			Unit newUnit = CreateUnit(unitStats, playerIndex, spawnPosition, spawnRotation);
			newUnit.SetEnteringPlayDelay();
			return newUnit;
		}

		//used for effects; can overlap towers
		public Unit SpawnUnitOnFullField(int playerIndex, int unitIdentifier, Vector2Fixed spawnPosition) {
			//constrain spawn point to not overlap other units
 			spawnPosition = RestrictSpawnPositionFullField(playerIndex, spawnPosition);
			
            gameSimulationContext.lockstepSimulation.Process(
                delegate( ILockstepSimulant simulant ) {
                    //get a unit
                    Unit unit = simulant as Unit;
                    if( unit != null ) {
                        if( unit.Position == spawnPosition ) {
                            spawnPosition += new Vector2Fixed( 1, 0 );
                        }
                    }
                }
            );

			//spawn the unit
			Unit newUnit = CreateUnit(unitIdentifier, playerIndex, spawnPosition);
			newUnit.SetEnteringPlayDelay();
			return newUnit;
		}
		
		//used for effects; can overlap towers, no restrictions
		public Unit SpawnUnitOnFieldUnrestricted(int playerIndex, int unitIdentifier, Vector2Fixed spawnPosition) {
			//spawn the unit
			Unit newUnit = CreateUnit(unitIdentifier, playerIndex, spawnPosition);
			newUnit.SetEnteringPlayDelay();
			return newUnit;
		}

		//used for effects; can overlap towers, no restrictions	, supports specifying unit stats
		public Unit SpawnUnitOnFieldUnrestricted(int playerIndex, UnitStats unitStats, Vector2Fixed spawnPosition) {
			//spawn the unit
			Unit newUnit = CreateUnit(unitStats, playerIndex, spawnPosition);
			newUnit.SetEnteringPlayDelay();
			return newUnit;
		}

		//constrain spawn point to players side of the field
		public Vector2Fixed RestrictSpawnPosition( int playerIndex, Vector2Fixed spawnPosition, long spawnRadius = 0 ) {
			
			// X is clamped symmetrically to plus or minus FieldSpawnMaximumX.
			if (spawnPosition.X > gameSimulationContext.ruleset.MatchRuleset.FieldSpawnMaximumX) {
				spawnPosition.X = gameSimulationContext.ruleset.MatchRuleset.FieldSpawnMaximumX;

			}
			if (spawnPosition.X < -gameSimulationContext.ruleset.MatchRuleset.FieldSpawnMaximumX) {
				spawnPosition.X = -gameSimulationContext.ruleset.MatchRuleset.FieldSpawnMaximumX;
			}
			
			// For player 0, the Y limit is looked up by blueTowerCount. With a limit of 20000, a Y
			// of 30000 becomes 20000, and the floor stays -58000.
			if (playerIndex == 0) {
				//has valid questions as different walls are broken.
				spawnPosition.Y = System.Math.Min( spawnPosition.Y, gameSimulationContext.ruleset.MatchRuleset.FieldSpawnMaximumZByTowerCount[ gameSimulationContext.blueTowerCount ] );
				spawnPosition.Y = System.Math.Max( spawnPosition.Y, -GameConstants.FieldHalfLength );
			} else {
				// For player 1, the bound is mirrored: Y is at least minus the limit for
				// redTowerCount and at most 58000.
				spawnPosition.Y = System.Math.Max( spawnPosition.Y, -gameSimulationContext.ruleset.MatchRuleset.FieldSpawnMaximumZByTowerCount[ gameSimulationContext.redTowerCount ] );
				spawnPosition.Y = System.Math.Min( spawnPosition.Y, GameConstants.FieldHalfLength );
			}
			
			spawnPosition = MovePositionOutOfTowers( playerIndex, spawnPosition, spawnRadius );
			
			return spawnPosition;
		}
		
		//constrain spawn position but not to players side of the field
		public Vector2Fixed RestrictSpawnPositionFullField( int playerIndex, Vector2Fixed spawnPosition ) {
			if( spawnPosition.X > gameSimulationContext.ruleset.MatchRuleset.FieldSpawnMaximumX ) {
				spawnPosition.X = gameSimulationContext.ruleset.MatchRuleset.FieldSpawnMaximumX;
				
			}
			if( spawnPosition.X < -gameSimulationContext.ruleset.MatchRuleset.FieldSpawnMaximumX ) {
				spawnPosition.X = -gameSimulationContext.ruleset.MatchRuleset.FieldSpawnMaximumX;
			}

            spawnPosition.Y = System.Math.Min( spawnPosition.Y, GameConstants.FieldHalfLength );
			spawnPosition.Y = System.Math.Max( spawnPosition.Y, -GameConstants.FieldHalfLength );
			
			spawnPosition = MovePositionOutOfTowers( playerIndex, spawnPosition );
			
			return spawnPosition;
		}
		
		/// <summary>
		/// At most one tower is applied, in the order red back, red fore, blue back, blue fore. The
		/// point is pushed only along X, to that tower's edge, so it can land inside a later tower.
		/// </summary>
		public Vector2Fixed MovePositionOutOfTowers( int playerIndex, Vector2Fixed spawnPosition, long spawnRadius = 0 ) {
			//move unit out of the way of towers
			if( spawnPosition.Y > gameSimulationContext.redBackTowerUnit.Position.Y - gameSimulationContext.redBackTowerUnit.spRadius &&
				spawnPosition.Y < gameSimulationContext.redBackTowerUnit.Position.Y + gameSimulationContext.redBackTowerUnit.spRadius &&
				spawnPosition.X < gameSimulationContext.redBackTowerUnit.Position.X + gameSimulationContext.redBackTowerUnit.spRadius ) {
				spawnPosition.X = gameSimulationContext.redBackTowerUnit.Position.X + gameSimulationContext.redBackTowerUnit.spRadius;
			} else if( spawnPosition.Y > gameSimulationContext.redForeTowerUnit.Position.Y - gameSimulationContext.redForeTowerUnit.spRadius &&
				spawnPosition.Y < gameSimulationContext.redForeTowerUnit.Position.Y + gameSimulationContext.redForeTowerUnit.spRadius &&
				spawnPosition.X > gameSimulationContext.redForeTowerUnit.Position.X - gameSimulationContext.redForeTowerUnit.spRadius ) {
				spawnPosition.X = gameSimulationContext.redForeTowerUnit.Position.X - gameSimulationContext.redForeTowerUnit.spRadius;
			} else if( spawnPosition.Y > gameSimulationContext.blueBackTowerUnit.Position.Y - gameSimulationContext.blueBackTowerUnit.spRadius &&
				spawnPosition.Y < gameSimulationContext.blueBackTowerUnit.Position.Y + gameSimulationContext.blueBackTowerUnit.spRadius &&
				spawnPosition.X > gameSimulationContext.blueBackTowerUnit.Position.X - gameSimulationContext.blueBackTowerUnit.spRadius ) {
				spawnPosition.X = gameSimulationContext.blueBackTowerUnit.Position.X - gameSimulationContext.blueBackTowerUnit.spRadius;
			} else if( spawnPosition.Y > gameSimulationContext.blueForeTowerUnit.Position.Y - gameSimulationContext.blueForeTowerUnit.spRadius &&
				spawnPosition.Y < gameSimulationContext.blueForeTowerUnit.Position.Y + gameSimulationContext.blueForeTowerUnit.spRadius &&
				spawnPosition.X < gameSimulationContext.blueForeTowerUnit.Position.X + gameSimulationContext.blueForeTowerUnit.spRadius ) {
				spawnPosition.X = gameSimulationContext.blueForeTowerUnit.Position.X + gameSimulationContext.blueForeTowerUnit.spRadius;
			}
			
			//TAM-648; there is a unique edge case in some levels (towers destroyed, then line drawn temporarily across the potential spawn point).  To force regular cycles to move to a spawn point that is
			//less likely to conflict, let's ensure given a radius that its specified position is empty.  If not, continuing offsetting along the vector until it is it.
			if (spawnRadius > 0)
			{
				OverlapCircle overlapCircle = new OverlapCircle();
				overlapCircle.shapeRadius = spawnRadius;
				overlapCircle.centerPoint = spawnPosition;
				int targetSearchFlags = GameConstants.Player0Flag | GameConstants.Player1Flag | GameConstants.GroundFlag;

				bool foundConflict = false;
				// This is the step count needed to reach the origin. For length 10000 and radius
				// 3000, it is 10000/3000+1 = 4, so up to 3 circles are tested before falling back.
				long numAttempts = (spawnPosition.Length / spawnRadius) + 1;
				//continually iterate as long as we didn't hit a case where it'd be an infinite loop.
				for (int i = 0; i < numAttempts; ++i)
				{
					//okay, now the hail mary.  Place them all at the origin.
					if (i == (numAttempts - 1))
					{
						// On the last attempt the point goes to the origin without any overlap
						// test.
						spawnPosition = Vector2Fixed.Zero;
						break;
					}
					// The center moves each loop, so the overlap list is queried again for every
					// attempt.
					IEnumerable<Dalvodor.Lockstep.SpatialSystem.ISpatialObject> listOfOverlapped = gameSimulationContext.spatialPartition.ListOverlappedObjects(overlapCircle, (targetObjectFlags) => GameConstants.DoesTargetObjectMatchPhysicalSearchFlags(targetObjectFlags, targetSearchFlags));

					foreach (ISpatialObject spatialObject in listOfOverlapped)
					{
						Unit unit = spatialObject as Unit;
						NavigationBlocker navigationBlocker = spatialObject as NavigationBlocker;
						if (unit != null && unit.unitStatsModifier != null && unit.unitStatsModifier.lifeStat != null && unit.unitStatsModifier.lifeStat.isBuilding)
						{
							foundConflict = true;
							break;
						}
						else if (navigationBlocker != null)
						{
							foundConflict = true;
							break;
						}
					}

					if (!foundConflict)
					{
						spawnPosition = overlapCircle.centerPoint;
						break;
					}
					else
					{
						// The flag is reset so each attempt is judged on its own overlaps.
						foundConflict = false;
						// The direction comes from the unchanged input point, so every step lies
						// on the same line toward the origin.
						overlapCircle.centerPoint += -spawnPosition.Normalized * spawnRadius;
					}
				}
			}

			return spawnPosition;
		}
		
		public void AddSpawnPortal( PortalCard newPortal, int playerIndex ) {
			//ensure a player's only got 1 spawn portal at a time
			RemoveSpawnPortal( playerIndex );
			
			//save our new portal
			unitSpawnPortals[playerIndex] = newPortal;
		}
		
		public void RemoveSpawnPortal( int playerIndex ) {
			//remove our existing portal, if we have one
			if( unitSpawnPortals[playerIndex] != null ) {
				// RemovePortal is called before the slot is cleared, so the old portal always gets
				// its teardown.
				unitSpawnPortals[playerIndex].RemovePortal();
			}
			
			unitSpawnPortals[playerIndex] = null;
		}

		/// <summary>
		/// Units placed here skip clamping, the exact-position nudge and the entering-play delay.
		/// With a portal for this player and a non-zero pattern, the point is clamped inside
		/// GetNextUnitSpawnPosition.
		/// </summary>
		public void SpawnUnitsAtCastle(int playerIndex, UnitStats unitStats, int unitsToSpawn, int spawnPattern )
		{
			for( int i = 0; i < unitsToSpawn; i++ ) {
				//obtain a translated floating spawn point from the predefined offsets
				Vector2Fixed spawnPoint = GetNextUnitSpawnPosition( playerIndex, spawnPattern );
				
				//spawn unit
				Unit unit = CreateUnit( unitStats, playerIndex, spawnPoint );
				
				//add to spawn portal if one exists
				if( unitSpawnPortals[playerIndex] != null && unit != null ) {
					unitSpawnPortals[playerIndex].AddSpawnedUnit( unit );
				}
			}
		}
		
		public Vector2Fixed GetNextUnitSpawnPosition( int playerIndex, int spawnPattern ) {
			//each time we spawn around the castle, we should cycle through the spawn offsets in a uniform manner (0 at first, 1 the second time, 2 the third, wraps back to 0, etc)
			int currentIndex = currentSpawnCycleIndexes[spawnPattern];
			
			//we also keep track of how long it's been since we last used this cycle series.  We should reset back to index 0 if more than a second has passed; this prevents us
			//from picking an unwalkable point if the opponent has blocked off an area we use for spawning since the last spawn cycle (a spawn offset point outside a wall cast on top of the castle
			//would cause units to stop moving, etc)
			long currentTimestamp = gameSimulationContext.lockstepSimulation.SimulationFrame * LockstepSimulation.FrameMilliseconds;
			long lastCycleTimestamp = lastSpawnCycleUseTimestamps[spawnPattern];
			// A gap of 20 or more frames restarts the cycle at offset 0. Since the array starts at
			// 0, the very first use also restarts it.
			if( lastCycleTimestamp + 1000 <= currentTimestamp ) {
				//been over a second; uniform cycle reset
				currentIndex = 0;
			}
			
			//find our spawn point based on the room being generated
			Vector2Fixed worldOffsetPos = GameConstants.spawnPointOffsets[spawnPattern][currentIndex];

			//advance the cycle index by 1, wrapping at the total number of spawn points we have
			currentSpawnCycleIndexes[spawnPattern] = (currentIndex + 1) % GameConstants.spawnPointOffsets[spawnPattern].Length;
			//update the timestamp of the last cycle use
			lastSpawnCycleUseTimestamps[spawnPattern] = currentTimestamp;
			
			//check to see if we're spawning units from a portal, in which case we add these points to where the portal is
			Vector2Fixed spawnPoint = Vector2Fixed.Zero;
			// Pattern 0 always spawns at a castle, even when a portal exists.
			if( spawnPattern != 0 && unitSpawnPortals[playerIndex] != null ) {
				// The offsets count from the castle's centre, forward distance included; out of a portal the pattern starts at the portal.
				worldOffsetPos.Y -= GameConstants.spawnPointOffsets[spawnPattern][0].Y;
				if( playerIndex == 0 ) {
					spawnPoint = unitSpawnPortals[playerIndex].position + worldOffsetPos;
				} else {
					// Player 1 subtracts the offset, mirroring the layout through the point.
					spawnPoint = unitSpawnPortals[playerIndex].position - worldOffsetPos;
				}

				spawnPoint = RestrictSpawnPositionFullField( playerIndex, spawnPoint );
			} else if( playerIndex == 0 ) {
				// Player 0 uses the red castle and player 1 the blue castle, matching the rotation
				// mapping in CreateUnit.
				spawnPoint = GameConstants.redCastlePosition + worldOffsetPos;
			} else {
				spawnPoint = GameConstants.blueCastlePosition - worldOffsetPos;
			}
			return spawnPoint;
		}

		public long GetUnitStatRadius(int playerIndex, int unitIdentifier)
		{
			//fetch stats for this unit
			UnitStats unitStats = GetUnitStats(unitIdentifier, playerIndex);
			
			return unitStats.spatialStat.unitRadius;
		}
		
		private Unit CreateUnit(int unitIdentifier, int playerIndex, Vector2Fixed position) {
			UnitStats unitStats = GetUnitStats(unitIdentifier, playerIndex);
			return CreateUnit(unitStats, playerIndex, position);			
		}
        private Unit CreateUnit( UnitStats unitStats, int playerIndex, Vector2Fixed position ) {
			//default rotation 0 for red unit, 180 for blue unit
			long rotation = (playerIndex == 1) ? 180000 : 0;

			return CreateUnit( unitStats, playerIndex, position, rotation );
		}
        private Unit CreateUnit( UnitStats unitStats, int playerIndex, Vector2Fixed position, long rotation ) {
			//generate sim unit from stats
			UnitRule unitRule = gameSimulationContext.ruleset.GetUnitRule(unitStats.unitId);
			
            // Ids are pre-incremented, so the first unit gets 1 and ids rise by one for each unit
            // this factory creates.
            Unit unit = new Unit(gameSimulationContext.avoidanceAgentParameters, ++nextUnitIndexNumber);
			unit.gameSimulationContext = gameSimulationContext;
			unit.Position = position;
			// Setting the last-simulation position and rotation to the spawn values keeps anything
			// that interpolates between them from starting elsewhere.
			unit.lastSimulationPosition = unit.Position;
			unit.Rotation = rotation;
			unit.lastSimulationRotation = unit.Rotation;
			unit.unitStatsModifier = new UnitStatsModifier( unitStats );

			UnitBuilder.CreateUnitLife(unit, unitRule, unitStats);
			UnitBuilder.CreateUnitTarget(unit, unitRule, unitStats);
			UnitBuilder.CreateUnitMove(unit, unitRule, unitStats);
			UnitBuilder.CreateUnitAttack(unit, unitRule, unitStats);
			UnitBuilder.CreateUnitDamage(unit, unitRule, unitStats);
			UnitBuilder.CreateUnitFace(unit, unitRule, unitStats);
			UnitBuilder.CreateUnitDeath(unit, unitRule, unitStats);
			UnitBuilder.CreateUnitSpawn(unit, unitRule, unitStats);
			UnitBuilder.CreateUnitSpecial(unit, unitRule, unitStats);
			
			// Initialize runs only after every component is built, and listeners are told only
			// after that.
			unit.Initialize();

			OnUnitSpawned?.Invoke(unit);
			
			return unit;
		}
	}
}
