/*
 * Forwards animation events to the Monkey King visualizer: starting and stopping its cloud effect,
 * playing its slash effect and toggling its staff-stretch flag.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{

public class MonkeyKingAnimationEventHandler : MonoBehaviour
{
    public MonkeyKingUnitVisualizer unitVisualizer;

    public void StartCloudEffect()
    {
        unitVisualizer.StartCloudEffect();
    }

    public void StopCloudEffect()
    {
        unitVisualizer.StopCloudEffect();
    }

    public void StartStaffStretch()
    {
        unitVisualizer.stretchStaff = true;   
    }

    public void StopStaffStretch()
    {
        unitVisualizer.stretchStaff = false;
    }

    public void PlaySlashEffect()
    {
        unitVisualizer.PlaySlashEffect();
    }
}

}
