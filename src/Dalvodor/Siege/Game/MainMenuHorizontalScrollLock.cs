/*
 * Marks the main menu as horizontally locked while a drag runs on this object:
 * mainMenuHorizontalLocked is set at drag start and cleared at drag end. Each handler skips the
 * change if CanLock is false or any link from GameMaster.instance to mainMenu is null.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Dalvodor.Siege.Game
{
    public class MainMenuHorizontalScrollLock : MonoBehaviour, IBeginDragHandler, IEndDragHandler
    {
        // Nothing else turns the lock on, so it starts on.
        public bool CanLock { get; set; } = true;

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (GameMaster.instance == null || GameMaster.instance.pmc == null || GameMaster.instance.pmc.mainMenu == null || !CanLock) return;

            GameMaster.instance.pmc.mainMenu.mainMenuHorizontalLocked = true;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // If CanLock becomes false between the two drag events, this handler returns early and
            // the flag stays set.
            if (GameMaster.instance == null || GameMaster.instance.pmc == null || GameMaster.instance.pmc.mainMenu == null || !CanLock) return;

            GameMaster.instance.pmc.mainMenu.mainMenuHorizontalLocked = false;
        }
    }
}
