/*
 * Plays the UIClick sound through SoundManager whenever this object is clicked.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class OnClickSound : MonoBehaviour, IPointerClickHandler
{
    public void OnPointerClick(PointerEventData eventData)
    {
        SoundManager.instance.PlaySound(SoundManager.SoundType.UIClick, 1);
    }
}
