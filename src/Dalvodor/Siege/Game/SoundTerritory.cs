/*
 * Picks a looping sound for one area of the battlefield from how many units are attacking in it.
 * Clip changes go to an AudioCleanUp component on the same object, which crossfades them. Start
 * must run first: it records the clip already on mySource and looks up that component. ChooseSound
 * reads unitsAttacking as it stands when called.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using UnityEngine.Audio;
namespace Dalvodor.Siege.Game
{
	public class SoundTerritory : MonoBehaviour
	{
		public float zStart { get; set; }
		public float zEnd { get; set; }
		public int unitsAttacking { get; set; }
		public int unitsMoving { get; set; }

		public AudioSource mySource;
		public AudioClip smallBattle;
		public AudioClip smallMove;
		public AudioClip medBattle;
		public AudioClip medMove;
		public AudioClip largeBattle;
		public AudioClip largeMove;
		public AudioClip seigeBattle;
		public AudioClip ambience;

		public int smallBattleThreshold;
		public int medBattleThreshold;
		public int largeBattleThreshold;
		public int smallMoveThreshold;
		public int medMoveThreshold;
		public int largeMoveThreshold;

		public AudioMixerGroup smallBattleMixer;
		public AudioMixerGroup medBattleMixer;
		public AudioMixerGroup largeBattleMixer;
		public AudioMixerGroup smallMoveMixer;
		public AudioMixerGroup medMoveMixer;
		public AudioMixerGroup largeMoveMixer;
		public AudioMixerGroup ambienceMixer;

		private AudioClip playing;
		private AudioClip clipPlaying2;
		private AudioClip clipToPlayNext;
		private AudioMixerGroup mixerGroupToUseNext;

        private AudioCleanUp audioUtility;
        // Use this for initialization
        void Start () 
		{
			playing = mySource.clip;
            audioUtility = GetComponent<AudioCleanUp>();
		}

        /// <summary>
        /// Thresholds are checked largest first with strict greater-than. With small 5, medium 15
        /// and large 30, 20 attackers pick medBattle, and exactly 5 falls back to ambience.
        /// </summary>
        public void ChooseSound()
        {
            if (unitsAttacking > largeBattleThreshold)
            {
                clipToPlayNext = largeBattle;
                mixerGroupToUseNext = largeBattleMixer;
            }
            else if (unitsAttacking > medBattleThreshold)
            {
                clipToPlayNext = medBattle;
                mixerGroupToUseNext = medBattleMixer;
            }
            else if (unitsAttacking > smallBattleThreshold)
            {
                clipToPlayNext = smallBattle;
                mixerGroupToUseNext = smallBattleMixer;
            }
            else
            {
                clipToPlayNext = ambience;
                mixerGroupToUseNext = ambienceMixer;
            }

            if (playing != clipToPlayNext)
            {
                audioUtility.Crossfade(clipToPlayNext, mixerGroupToUseNext);
                // playing is read back from the active source, so it shows what AudioCleanUp
                // actually started.
                playing = audioUtility.activeSource.clip;
            }
        }



        /// <summary>
        /// Always targets ambience. The crossfade runs only when the flag is true and ambience is
        /// not already playing.
        /// </summary>
        public void ChooseSound(bool shouldCrossfadeOff)
        {
	clipToPlayNext = ambience;
	mixerGroupToUseNext = ambienceMixer;
	
            if (shouldCrossfadeOff && (playing != clipToPlayNext))
            {
                audioUtility.Crossfade(clipToPlayNext, mixerGroupToUseNext);
                playing = audioUtility.activeSource.clip;
            }
        }
    }
}
