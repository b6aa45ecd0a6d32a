/*
 * Shows hoverVisual while the pointer is over the object and hides it on exit. Awake hides it at
 * start, and a Button must be on the same object.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]

public class ButtonVisual : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    Button button; 
    public GameObject hoverVisual;

    public void OnPointerEnter(PointerEventData eventData)
    {
        hoverVisual.SetActive(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        hoverVisual.SetActive(false);
    }


    void Awake()
    {
        button = GetComponent<Button>();
        hoverVisual.SetActive (false);
    }
} 
