/*
 * Shows hoverFrame while the pointer is over this object and hides it on exit; hoverFrame must be
 * assigned before either event arrives.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ProjectGridHoverHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public GameObject hoverFrame;

    public void OnPointerEnter(PointerEventData eventData)
    {
        hoverFrame.SetActive(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        hoverFrame.SetActive(false);
    }
}
