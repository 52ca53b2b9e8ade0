using UnityEngine;
using TMPro;
using UnityEngine.EventSystems; // Required when using Event data.

[RequireComponent(typeof(TextMeshProUGUI))]
public class OpenHyperlinks : MonoBehaviour, IPointerClickHandler
{
    private Camera pCamera; // define your canvas camera

    void Awake()
    {
        Transform parent = transform; //Get the parent transform
        // Walks up to the root transform, whose Canvas supplies the camera; no Canvas on the root
        // makes the next lines fail.
        while (parent.parent != null) // while there is a parent
        {
            parent = parent.parent; //find next parent
        }
        Canvas canvas = parent.GetComponent<Canvas>();
        pCamera = canvas.worldCamera;
    }

    public void OnPointerClick(PointerEventData eventData)
    {

        // Canvases in Screen Space - Overlay mode have no world camera; the hit test takes the
        // null camera as screen space.
        TextMeshProUGUI pTextMeshPro = GetComponent<TextMeshProUGUI>();
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(pTextMeshPro, Input.mousePosition, pCamera);
        if (linkIndex != -1)
        {
            // The link ID is opened as the web address.
            var linkInfo = pTextMeshPro.textInfo.linkInfo[linkIndex];
            Application.OpenURL(linkInfo.GetLinkID());
        }
    }
}
