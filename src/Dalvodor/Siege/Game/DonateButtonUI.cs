/*
 * Turns pointer input on a donate button into donation presses. Releasing donates once, and
 * holding longer than holdDelay also donates every frame while donation buttons are active and the
 * same request is shown. Update drives the hold check; exiting the button ends the hold and skips
 * the release donation.
 */
using UnityEngine;
using UnityEngine.EventSystems;
namespace Dalvodor.Siege.Game
{
    public class DonateButtonUI : MonoBehaviour, IPointerUpHandler,IPointerDownHandler,IPointerExitHandler
    {
        public void OnPointerDown(PointerEventData e)
        {
            // The id is stored so repeating stops if donationUI moves to another request mid-hold.
            this.pressDownId = this.donationUI.id;
            this.pointerDown = true;
            this.lastPress = Time.unscaledTime;
        }
        public void OnPointer()
        {
            // For a press at 5.0s with holdDelay 1, donations repeat each frame from just after
            // 6.0s.
            if (this.lastPress + this.holdDelay < Time.unscaledTime && DonationRequestMessageUI.DonationButtonsActive && this.pressDownId == this.donationUI.id)
            {
                this.donationUI.DonatePress();
            }
        }
        public void OnPointerUp(PointerEventData e)
        {
            if (!this.pointerDown)
            {
                return;
            }
            this.donationUI.DonatePress();
            // The large value keeps the hold condition false until the next press records a real
            // time.
            this.lastPress = 10000000f;
            this.pointerDown = false;
        }
        public void OnPointerExit(PointerEventData e)
        {
            this.pointerDown = false;
        }
        private void Update()
        {
            if (this.pointerDown)
            {
                this.OnPointer();
            }
        }
        public DonationRequestMessageUI donationUI;
        private bool pointerDown;
        private string pressDownId;
        private float lastPress = 10000000f;
        private float holdDelay = 1f;
    }
}
