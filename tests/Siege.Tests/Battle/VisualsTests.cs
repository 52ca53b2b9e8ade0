/*
 * Checks how battle visuals follow a headless battle's simulation. Each test builds prefab
 * components under one inactive holder and hands them to the context's visualizer factories. It
 * then spawns units or plays cards, alternating battle.Run for simulation steps with
 * EngineLoop.Run for engine frames, and watches the looks appear, move, tint, scale and get
 * destroyed. The constructor sets up shared state: the battle, its unit visualizer factory, and a
 * coordinator whose swapped team material indices give player 0 material 1. MockLooks replaces the
 * factory with a mock one parented under that coordinator.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Siege.Tests.Battle
{
	/// <summary>
	/// The battle's own visual classes as the scene sets them: prefabs (under an inactive holder,
	/// as prefab assets are) on the factories and the coordinator's team materials.
	/// </summary>
	public class VisualsTests
	{
		/// <summary>
		/// xUnit makes a new instance for every test, so each test starts with a fresh battle,
		/// factory, coordinator and prefab holder.
		/// </summary>
		readonly HeadlessBattle battle = new HeadlessBattle();
		readonly UnitVisualizerFactory units;
		/// <summary>
		/// Deactivated below, so the templates under it stay inactive in the hierarchy as prefab
		/// assets do, while their own activeSelf stays true for the clones made from them.
		/// </summary>
		readonly GameObject prefabs = new GameObject("Prefabs");
		readonly GameCoordinator coordinator;

		public VisualsTests()
		{
			prefabs.SetActive(false);
			units = (UnitVisualizerFactory)battle.Context.unitVisualizerFactory;
			coordinator = new GameObject("Coordinator").AddComponent<GameCoordinator>();
			// Player 0 maps to material index 1 and player 1 to index 0; the unit test expects a
			// player-0 swordsman to render with teamMaterial[1].
			coordinator.teamMaterialIndex = new[] { 1, 0 };
			coordinator.unitVisualizerFactory = units.gameObject;
		}

		/// <summary>
		/// Makes a named object under the inactive holder and returns the added component, so a
		/// test can configure it before any factory clones it.
		/// </summary>
		T Prefab<T>(string name) where T : Component
		{
			var prefab = new GameObject(name);
			prefab.transform.SetParent(prefabs.transform);
			return prefab.AddComponent<T>();
		}

		/// <summary>
		/// The Mock* looks as a battle scene holds them: their factory under the coordinator.
		/// </summary>
		MockUnitVisualizerFactory MockLooks()
		{
			var looks = new GameObject("Mock units").AddComponent<MockUnitVisualizerFactory>();
			looks.transform.SetParent(coordinator.transform);
			// Sized by UnitId.MAX so a unit id indexes its mock look; ids given no look stay null.
			looks.mockVisualizers = new MockUnitVisualizer[(int)UnitId.MAX];
			looks.mockVisualizers[(int)UnitId.Swordsman] = Prefab<MockUnitVisualizer>("Swordsman");
			looks.mockVisualizers[(int)UnitId.Hydra] = Prefab<MockHydraUnitVisualizer>("Hydra");
			// ParticleSystem.main is a struct whose setters write through to the system, so
			// turning off playOnAwake on this copy sticks and the cone plays only when the hydra
			// starts it.
			var main = ((MockHydraUnitVisualizer)looks.mockVisualizers[(int)UnitId.Hydra]).freezeConeVisualizer.main;
			main.playOnAwake = false;
			// Passing true also finds components on inactive objects; every mock look gets one
			// material per team, and the same array serves body and minimap.
			foreach (var look in prefabs.GetComponentsInChildren<MockUnitVisualizer>(true)) {
				look.teamMaterial = look.minimapTeamMaterial = new[] { new Material(), new Material() };
			}
			// From here on, units spawned in this battle get mock looks.
			battle.Context.unitVisualizerFactory = looks;
			return looks;
		}

		[Fact]
		public void AHydrasFreezeConeShowsFromItsHeadsWindupUntilItsShot()
		{
			MockLooks();
			var hydra = battle.Spawn(0, UnitId.Hydra, 0, -20000);
			for (int i = -1; i <= 1; i++) {
				// Three enemy swordsmen 6000 units in front of the hydra, at x -4000, 0 and 4000,
				// give it targets.
				battle.Spawn(1, UnitId.Swordsman, i * 4000, -14000);
			}
			// Attacker status 1 is the head whose windup and shot the cone follows.
			var freezeHead = ((MultipleRangedAttacks)hydra.unitAttack).attackerStatuses[1];
			var cone = ((MockHydraUnitVisualizer)hydra.unitVisualizer).freezeConeVisualizer;
			// Steps at most 100 times, one step at a time, until that head enters its windup; the
			// cone must play then and stop ten steps later once the head is finishing its attack.
			for (int frame = 0; frame < 100 && freezeHead.currentAttackPhase != AttackPhase.StartingAttack; frame++) {
				battle.Run(1);
			}
			Assert.True(cone.isPlaying);
			battle.Run(10);
			Assert.Equal(AttackPhase.FinishingAttack, freezeHead.currentAttackPhase);
			Assert.False(cone.isPlaying);
		}

		[Fact]
		public void TheMockLooksGoWithTheBattle()
		{
			MockLooks();
			var look = (MockUnitVisualizer)battle.Spawn(0, UnitId.Swordsman, 0, -20000).unitVisualizer;
			// Leaving the battle destroys the coordinator's object (GameCoordinator.CloseBattleScene).
			Object.Destroy(coordinator.gameObject);
			// Unity destroys objects at the end of a frame, so one engine frame must pass before
			// the look compares equal to null; it goes because MockLooks placed its factory under
			// the coordinator's object.
			EngineLoop.Run(1);
			Assert.True(look == null);
		}

		[Fact]
		public void AUnitShowsAsItsPrefabInItsTeamsColourFollowsItAndSinksAwayWhenItDies()
		{
			var look = Prefab<UnitVisualizer>("Swordsman");
			var team = look.gameObject.AddComponent<UnitTeamColor>();
			// One material per team; with the constructor's swapped indices, this player-0 unit
			// shows teamMaterial[1].
			team.teamMaterial = new[] { new Material(), new Material() };
			units.damageColor = new[] { Color.red, Color.blue };
			units.unitVisualizers = new UnitVisualizer[(int)UnitId.MAX];
			units.unitVisualizers[(int)UnitId.Swordsman] = look;

			var unit = battle.Spawn(0, UnitId.Swordsman, 0, -20000);
			var visualizer = Assert.IsType<UnitVisualizer>(unit.unitVisualizer);
			// The factory instantiates the prefab, hence Unity's "(Clone)" suffix on the name.
			Assert.Equal("Swordsman(Clone)", visualizer.name);
			Assert.Same(team.teamMaterial[1], visualizer.teamRenderer.sharedMaterial);
			// Forty steps let the swordsman walk off its spawn at z -20 (simulation -20000 over
			// 1000), then one engine frame copies the unit's position onto the look.
			battle.Run(40);
			EngineLoop.Run(1);
			Assert.NotEqual(-20f, visualizer.transform.position.z);
			Assert.Equal(unit.Position.ToVector3(), visualizer.transform.position);

			// Damage equal to the current life kills the unit; one frame later the look is still
			// there in the factory's death color, and it is gone after 150 frames as it sinks
			// away.
			unit.unitLife.TakeDamage(unit, unit.unitLife.currentLife);
			EngineLoop.Run(1);
			Assert.True(visualizer != null);
			Assert.Equal(units.deathColor, visualizer.teamRenderer.material.color);
			EngineLoop.Run(150);
			Assert.True(visualizer == null);
		}

		[Fact]
		public void ASpellsVisualizationStandsOnItsCircleTintsWhatItHoldsAndGoesWhenTheSpellEnds()
		{
			var coldsnap = Prefab<ColdsnapVisualization>("Coldsnap");
			coldsnap.meshColor = Color.cyan;
			// The field's scale is the spell radius in world units over this base: shape radius
			// 3000 gives 3, and 3 / 1.5 = 2, the scale checked below.
			coldsnap.fieldEffectBaseRadius = 1.5f;
			var spells = new GameObject("Spells").AddComponent<SpellVisualizerFactory>();
			// Length Coldsnap + 1 makes the Coldsnap id the last valid index.
			spells.spellVisualizers = new GameObject[(int)CardId.Coldsnap + 1];
			spells.spellVisualizers[(int)CardId.Coldsnap] = coldsnap.gameObject;
			battle.Context.spellVisualizerFactory = spells;
			var stat = new ColdsnapCardStat();
			stat.effectArea.shapeRadius = 3000;

			var spell = battle.Context.spellVisualizerFactory.CreateVisualizer((int)CardId.Coldsnap, new ColdsnapCard());
			// Simulation (4000, -10000) becomes world (4, 0, -10): both coordinates are divided by
			// 1000, and the second one goes on z.
			spell.InitializeFieldEffect(stat, new Vector2Fixed(4000, -10000));
			var field = ((RadiusSpellVisualization)spell).fieldEffect;
			Assert.Equal(new Vector3(4f, 0f, -10f), field.transform.position);
			Assert.Equal(Vector3.one * 2f, field.transform.localScale);
			var unit = battle.Spawn(0, UnitId.Swordsman, 4000, -10000);
			// The unit effect tints the unit's team renderer with meshColor, cyan here.
			spell.InitializeUnitEffect(unit);
			var body = ((UnitVisualizer)unit.unitVisualizer).teamRenderer;
			Assert.Equal(Color.cyan, body.material.color);

			// Removing the field destroys only the field object; the visualization lives on while
			// it still holds a unit, and goes once its last unit effect is removed, which also
			// turns the body back to white.
			spell.RemoveFieldEffectNow();
			EngineLoop.Run(1);
			Assert.True(field == null);
			Assert.True((RadiusSpellVisualization)spell != null);
			spell.RemoveUnitEffectNow(unit);
			EngineLoop.Run(1);
			Assert.Equal(Color.white, body.material.color);
			Assert.True((RadiusSpellVisualization)spell == null);
		}

		[Fact]
		public void AFrozenOrProtectedUnitShowsTheEffectInItsTeamsColourUntilTheEffectEnds()
		{
			// Indexed by effect id; only Frozen and Protection are given looks.
			units.effectVisualizers = new UnitEffectVisualizer[5];
			foreach (var id in new[] { GameConstants.UnitEffectId.Frozen, GameConstants.UnitEffectId.Protection }) {
				var look = Prefab<UnitEffectVisualizerTeamColor>(id.ToString());
				var particles = new GameObject("Glow").AddComponent<ParticleSystem>();
				particles.transform.SetParent(look.transform);
				var main = particles.main;
				// With playOnAwake off, isPlaying shows that adding the effect started the glow.
				main.playOnAwake = false;
				look.playOnAdd = new[] { particles };
				look.teamColors = new[] { Color.red, Color.blue };
				look.destroyVisualDelay = 0.5f;
				units.effectVisualizers[(int)id] = look;
			}
			// A player-1 unit, which maps to index 0 through the swapped indices, so its glow
			// starts red.
			var unit = battle.Spawn(1, UnitId.Swordsman, 0, 20000);
			// Both effects last 500 ms, and the ten steps below outlast them: each effect is
			// removed, its particles stop, its look leaves the unit at once, and it is destroyed
			// after destroyVisualDelay.
			var effects = new IUnitEffect[] {
				new FrozenUnitEffect() { millisecondsTillEffectExpires = 500 },
				new ProtectionUnitEffect() { millisecondsTillEffectExpires = 500, effectId = GameConstants.UnitEffectId.Protection }
			};
			foreach (var effect in effects) {
				unit.AddEffect(effect);
				var shown = ((UnitVisualizer)unit.unitVisualizer).GetComponentInChildren<UnitEffectVisualizerTeamColor>();
				Assert.StartsWith(effect is FrozenUnitEffect ? "Frozen" : "Protection", shown.name);
				Assert.True(shown.playOnAdd[0].isPlaying);
				Assert.Equal(Color.red, shown.playOnAdd[0].main.startColor.color);
				battle.Run(10);
				Assert.False(shown.playOnAdd[0].isPlaying);
				Assert.Null(((UnitVisualizer)unit.unitVisualizer).GetComponentInChildren<UnitEffectVisualizerTeamColor>());
				EngineLoop.Run(40);
				Assert.True(shown == null);
			}
		}

		[Fact]
		public void GrowEnlargesTheLooksOfTheUnitsItGrowsAndShrinksThemBackWhenItEnds()
		{
			new GameObject("Audio").AddComponent<Dalvodor.Siege.AudioManager>();
			var spells = new GameObject("Spells").AddComponent<SpellVisualizerFactory>();
			spells.spellVisualizers = new GameObject[(int)CardId.Grow + 1];
			var grow = Prefab<GrowVisualization>("Grow");
			grow.fieldEffectPrefab.name = "GrowField";
			spells.spellVisualizers[(int)CardId.Grow] = grow.gameObject;
			battle.Context.spellVisualizerFactory = spells;
			// Sets Grow's first radius entry to 2500, then regenerates player 0's spell stats so
			// the change applies; 2500 shows as a field scale of 2.5.
			battle.Context.ruleset.GetCardRule((int)CardId.Grow).Stats["radius"][0] = 2500;
			battle.Context.cardFactory.GenerateSpellStats(0);
			var look = ((UnitVisualizer)battle.Spawn(0, UnitId.Swordsman, 0, -20000).unitVisualizer).transform;
			Vector3 before = look.localScale;
			// Plays Grow for player 0 on the swordsman's position.
			battle.Play(0, CardId.Grow, 1, 0, -20000);
			battle.Run(2);
			Assert.Equal(Vector3.one * 2.5f, GameObject.Find("GrowField(Clone)").transform.localScale);
			EngineLoop.Run(90);
			// After 90 frames the look is more than 10% larger; 170 more steps end the spell, and
			// 90 frames bring it back to exactly its starting scale.
			Assert.True(look.localScale.x > before.x * 1.1f);
			battle.Run(170);
			EngineLoop.Run(90);
			Assert.Equal(before, look.localScale);
		}

		[Fact]
		public void AManaCannonsBeamSoundKeepsPlayingWhenItFiresAgainWhileTheSoundWindsDown()
		{
			new GameObject("Audio").AddComponent<Dalvodor.Siege.AudioManager>();
			var look = Prefab<ManaCannonUnitVisualizer>("ManaCannon");
			var beam = Prefab<EffectPlayer>("Beam");
			beam.transform.SetParent(look.transform);
			beam.gameObject.AddComponent<TargetedLineRenderer>();
			look.attackEffects = new[] { beam };
			// The beam sound winds down over 2 s after a shot ends.
			look.beamWindDownDuration = 2f;
			look.gameObject.AddComponent<Dalvodor.Siege.AudioCleanUp>().loopingSource.loop = true;
			units.unitVisualizers = new UnitVisualizer[(int)UnitId.MAX];
			units.unitVisualizers[(int)UnitId.ManaCannon] = look;
			var cannon = battle.Spawn(0, UnitId.ManaCannon, 0, -20000);
			var first = battle.Spawn(1, UnitId.Swordsman, 0, -15000);
			var next = battle.Spawn(1, UnitId.Gorgon, 0, -12000);
			// Sixty-second stuns keep both targets in place for the cannon's beam.
			first.AddIntrinsicEffect(new StunEffect() { millisecondsTillEffectExpires = 60000 });
			next.AddIntrinsicEffect(new StunEffect() { millisecondsTillEffectExpires = 60000 });
			var sound = ((ManaCannonUnitVisualizer)cannon.unitVisualizer).GetComponent<Dalvodor.Siege.AudioCleanUp>().loopingSource;
			// Steps at most 200 times until the beam's looping sound starts.
			for (int i = 0; i < 200 && !sound.isPlaying; i++) {
				battle.Run(1);
				EngineLoop.Run(1);
			}
			// Killing the first target ends that shot; the cannon's next shot is seen when the
			// Gorgon's life drops.
			first.unitLife.TakeDamage(first, first.unitLife.currentLife);
			EngineLoop.Run(1);
			long full = next.unitLife.currentLife;
			for (int i = 0; i < 200 && next.unitLife.currentLife == full; i++) {
				battle.Run(1);
				EngineLoop.Run(1);
			}
			// 150 frames later the sound must still play at full volume, because the new shot came
			// during the wind-down.
			EngineLoop.Run(150);
			Assert.True(sound.isPlaying);
			Assert.Equal(1f, sound.volume);
		}

		[Fact]
		public void AnInstantSpellsLookPlaysOutAndABuffsGoesWhenItEndsOnAUnitThatDiedUnderItOrWasJustHit()
		{
			var spells = new GameObject("Spells").AddComponent<SpellVisualizerFactory>();
			spells.spellVisualizers = new GameObject[(int)CardId.HoldTheLine + 1];
			var fireball = Prefab<RadiusSpellVisualization>("Fireball");
			// A one-second, non-looping blast, so Fireball's look ends on its own.
			fireball.fieldEffectPrefab = Prefab<ParticleSystem>("Blast").gameObject;
			var blast = fireball.fieldEffectPrefab.GetComponent<ParticleSystem>().main;
			blast.loop = false;
			blast.duration = 1f;
			spells.spellVisualizers[(int)CardId.Fireball] = fireball.gameObject;
			var holdTheLine = Prefab<ContagionVisualization>("HoldTheLine");
			holdTheLine.meshColor = Color.yellow;
			spells.spellVisualizers[(int)CardId.HoldTheLine] = holdTheLine.gameObject;
			battle.Context.spellVisualizerFactory = spells;
			// Two player-0 swordsmen at x 0 and 6000; Hold the Line lands between them at x 3000
			// and player 1's Fireball on the first.
			var dying = battle.Spawn(0, UnitId.Swordsman, 0, -20000);
			var hit = battle.Spawn(0, UnitId.Swordsman, 6000, -20000);
			var body = ((UnitVisualizer)hit.unitVisualizer).teamRenderer.material;
			battle.Play(0, CardId.HoldTheLine, 1, 3000, -20000);
			battle.Play(1, CardId.Fireball, 1, 0, -20000);
			battle.Run(2);
			// Unresistable damage of the full life kills the unit under both spells; both
			// visualizations are still under the factory a frame later, and after 60 frames the
			// blast and Fireball's visualization are gone.
			dying.unitLife.TakeUnresistableDamage(dying, dying.unitLife.currentLife);
			EngineLoop.Run(1);
			Assert.Equal(2, spells.transform.childCount);
			Assert.NotNull(GameObject.Find("Blast(Clone)"));
			EngineLoop.Run(60);
			Assert.Equal(1, spells.transform.childCount);
			Assert.Null(GameObject.Find("Blast(Clone)"));

			// A hit in the step the buff ends flashes, then leaves the unit white.
			battle.Run(118);
			Assert.Equal(Color.yellow, body.color);
			hit.unitLife.TakeDamage(hit, 1);
			battle.Run(1);
			// Ending the buff in the same step turns the body white; the next frame shows the hit
			// flash as black, ten frames later it is white again, and no spell visualization is
			// left.
			Assert.Equal(Color.white, body.color);
			EngineLoop.Run(1);
			Assert.Equal(Color.black, body.color);
			EngineLoop.Run(10);
			Assert.Equal(Color.white, body.color);
			Assert.Equal(0, spells.transform.childCount);
		}

		[Fact]
		public void AUnitsHealthBarFollowsItsLifeAndGoesWithItUnlessTheGameHidesThem()
		{
			// GameMaster.instance is set before the bars' first frame, since hideHealthBars is
			// read from it.
			GameMaster.instance = Prefab<GameMaster>("Game");
			var bars = new GameObject("Health bars").AddComponent<MockHealthBarUI>();
			bars.healthBarPrefab = Prefab<Slider>("Bar");
			EngineLoop.Run(1);
			// Counting the children after one frame skips bars made at start, so the new unit's
			// bar is the next child.
			int shown = bars.transform.childCount;
			var unit = battle.Spawn(0, UnitId.Swordsman, 2000, -20000);
			EngineLoop.Run(1);
			var bar = bars.transform.GetChild(shown).GetComponent<Slider>();
			Assert.Equal(1f, bar.value);
			// The bar sits at the unit's (2000, -20000) over 1000, with the simulation's second
			// coordinate on y.
			Assert.Equal(new Vector3(2f, -20f, 0f), bar.transform.localPosition);
			// A quarter of the current life leaves 0.75, and the bar shows it at once, with no
			// frame in between.
			unit.unitLife.TakeDamage(unit, unit.unitLife.currentLife / 4);
			Assert.Equal(0.75f, bar.value);
			unit.unitLife.TakeDamage(unit, unit.unitLife.currentLife);
			EngineLoop.Run(1);
			Assert.True(bar == null);

			// The castles' and towers' bars go too.
			GameMaster.instance.hideHealthBars = true;
			EngineLoop.Run(1);
			Assert.Null(bars.transform.Find("Bar(Clone)"));
		}

		[Fact]
		public void AHarbingerGathersTheSoulsOfUnitsDyingNearItAndGoesIntoItsSpawnWhenFull()
		{
			var rule = battle.Context.ruleset.GetUnitRule((int)UnitId.CorruptedWarrior);
			// Gives the CorruptedWarrior the harbinger behaviour, with a 10000 drain radius, 1000
			// ms soul travel and 4000 mana needed for its spawn.
			rule.UnitComponents.Special = "HarbingerSpawnAndDie";
			rule.Stats["soulDrainRadius"] = new List<int> { 10000 };
			rule.Stats["soulMoveDuration"] = new List<int> { 1000 };
			rule.Stats["soulManaDecayPerSecond"] = new List<int> { 500 };
			rule.Stats["manaValueForSpawn"] = new List<int> { 4000 };
			var harbinger = battle.Spawn(0, UnitId.CorruptedWarrior, 0, -40000);
			var gathering = harbinger.GetUnitEffect<HarbingerSpawnAndDieEffect>();
			var spawned = new List<Unit>();
			battle.Context.unitFactory.OnUnitSpawned += spawned.Add;
			battle.Context.unitFactory.AddUnitStat((int)UnitId.Swordsman, 1, 0, 3000);
			// Each victim dies on the harbinger's spot and its one soul is in flight two steps
			// later; after 20 more steps it has landed and added between 2000 and 2999. After the
			// second soul the total reaches 4000 and the harbinger is gone.
			for (int soul = 1; soul <= 2; soul++) {
				var victim = battle.Context.unitFactory.SpawnUnitOnFieldUnrestricted(1, (int)UnitId.Swordsman, harbinger.Position);
				battle.Run(1);
				victim.unitLife.TakeDamage(victim, victim.unitLife.currentLife);
				battle.Run(2);
				Assert.Single(gathering.activeSouls);
				Assert.Equal(victim.Position, gathering.activeSouls[0].startPosition);
				battle.Run(20);
				Assert.Empty(gathering.activeSouls);
				Assert.InRange(gathering.accumulatedManaValue, soul * 2000, soul * 3000 - 1);
				Assert.Equal(soul == 1, harbinger.Alive);
			}
			// Its spawn is two CorruptedZombies for player 0.
			Assert.Equal(2, spawned.FindAll(unit => unit.playerIndex == 0 && unit.unitStatsModifier.unitStats.unitId == (int)UnitId.CorruptedZombie).Count);
		}
	}
}
