using UnityEngine;
using Dalvodor.Siege;

public class AddClipsToAudioManager : MonoBehaviour
{
    public AudioIndex[] clips;

    // Start comes after every Awake of the scene, so the AudioManager is there by then.
    void Start()
    {
        AddClips();
    }

    /// <summary>
    /// Passes the clips in the inspector array to the shared AudioManager instance.
    /// </summary>
    public void AddClips()
    {
        AudioManager.instance.AddClipsToDictionary(clips);
    }

}
