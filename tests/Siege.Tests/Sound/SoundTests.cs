/*
 * Checks two audio paths, each on a scene reset by EngineLoop.Reset. AddClipsToAudioManager hands
 * its named clips to the AudioManager once a frame has run, so PlayUISound can find a clip by
 * name. SoundTerritory compares its unitsAttacking count with three thresholds, picks a clip and
 * mixer group, and passes them to an AudioCleanUp fader only when the choice changes.
 */
using Dalvodor.Siege;
using Dalvodor.Siege.Game;
using UnityEngine;
using Xunit;

namespace Siege.Tests.Sound
{
	public class SoundTests
	{
		[Fact]
		public void TheScenesClipsRegisterWithTheAudioManagerAndPlayByName()
		{
			EngineLoop.Reset();
			var manager = new GameObject("Audio").AddComponent<AudioManager>();
			var click = new AudioClip();
			var adder = new GameObject("Clips").AddComponent<AddClipsToAudioManager>();
			adder.clips = new[] { new AudioIndex() { name = "click", clip = click } };
			// The clips are handed over during this frame rather than when the components are
			// added, so the frame must run before playing.
			EngineLoop.Run(1);
			manager.PlayUISound("click");
			Assert.Same(click, manager.uiSource.lastOneShot);
		}

		[Fact]
		public void TheZoneCrossfadesToTheClipOfItsFightingAndOnlyWhenItChanges()
		{
			EngineLoop.Reset();
			var zone = new GameObject("Zone");
			var source = zone.AddComponent<AudioSource>();
			var fader = zone.AddComponent<AudioCleanUp>();
			var territory = zone.AddComponent<SoundTerritory>();
			source.clip = territory.ambience;
			territory.smallBattleThreshold = 2;
			territory.medBattleThreshold = 5;
			territory.largeBattleThreshold = 10;
			EngineLoop.Run(1);

			// 6 is above the medium threshold of 5 and below the large one of 10, so the medium
			// battle clip plays with its mixer group.
			territory.unitsAttacking = 6;
			territory.ChooseSound();
			Assert.Same(territory.medBattle, fader.activeSource.clip);
			Assert.Same(territory.medBattleMixer, fader.activeSource.outputAudioMixerGroup);
			var playing = fader.activeSource;
			// A second call with the same count keeps the same active source, so no new crossfade
			// starts.
			territory.ChooseSound();
			Assert.Same(playing, fader.activeSource);

			// A count equal to a threshold belongs to the tier below it.
			territory.unitsAttacking = 5;
			// 5 equals the medium threshold and is above the small one of 2, so it falls to the
			// small battle tier.
			territory.ChooseSound();
			Assert.Same(territory.smallBattle, fader.activeSource.clip);

			// Passing false keeps the battle clip, while passing true returns to the ambience even
			// though unitsAttacking is still 5.
			territory.ChooseSound(false);
			Assert.Same(territory.smallBattle, fader.activeSource.clip);
			territory.ChooseSound(true);
			Assert.Same(territory.ambience, fader.activeSource.clip);
		}
	}
}
