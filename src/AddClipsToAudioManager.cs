using UnityEngine;
using Dalvodor.Siege;

public class AddClipsToAudioManager : MonoBehaviour
{
    public AudioIndex[] clips;

    /// <summary>
    /// Passes the clips in the inspector array to the shared AudioManager instance.
    /// </summary>
    public void AddClips()
    {
        AudioManager.instance.AddClipsToDictionary(clips);
    }

}
