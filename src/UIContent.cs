/*
 * Holds references and small data for one UI element, such as a list row or button, so other
 * scripts can fill its texts and images and hook its events. Each click method invokes its
 * matching UnityEvent behind a private flag that is set on the first call, so later calls do
 * nothing. Only OnClick and OnSecondClick can clear their flags again, through resetAfter and
 * resetAfterSecond. OnValueChanged, OnInputChanged and ChangeText forward or apply values without
 * any guard.
 */
using Group3d.Notifications;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIContent : MonoBehaviour
{
    public TextMeshProUGUI nameText;

    public TextMeshProUGUI secondNameText;
    
    public TextMeshProUGUI descriptionText;
    
    public TextMeshProUGUI secondDescriptionText;
    
    public TextMeshProUGUI thirdDescriptionText;
    
    public TextMeshProUGUI fourthDescriptionText;

    public Image image;
     
    public Image secondImage;
    
    public Image thirdImage;
    
    public Image fourthImage;
    
    public RawImage rawImage;

    public Transform targetTransform;
    
    public GameObject targetObject;
    
    public GameObject targetSecondObject;
    
    public Slider slider;
    
    public Slider slider2;
    
    public Slider slider3;
    
    public TMP_InputField inputField;
    
    public Toggle toggle;
    
    public int intData;
    
    public bool boolData;
    
    public float floatData;
    
    public string stringData;
    
    public CaseDropPanel.Case Case;

    public Color color1;
    
    public Color color2;

    public UnityEvent onClickEvent;
    
    public UnityEvent onSecondClickEvent;
    
    public UnityEvent onClickDoubleEvent;
    
    public UnityEvent onSecondClickDoubleEvent;
    
    public UnityEvent onThirdClickEvent;
    
    public UnityEvent onFourthClickEvent;
    
    public UnityEvent onValueChangedEvent;

    public UnityEvent<string> onInputValueChangedEvent;

    /// <summary>
    /// Flags for the click methods. Each starts false and is set before its event runs.
    /// </summary>
    private bool onClickSuccess;
    
    private bool onSecondClickSuccess;
    
    private bool onClickDoubleSuccess;
    
    private bool onSecondClickDoubleSuccess;
    
    private bool onThirdClickSuccess;
    
    private bool onFourthClickSuccess;
    
    public bool resetAfter;
    
    public bool resetAfterSecond;

    /// <summary>
    /// The flag is set before invoking, so a listener that calls OnClick again during the invoke
    /// returns early. With resetAfter true, the flag clears after all listeners finish, so the next
    /// click fires again.
    /// </summary>
    public void OnClick()
    {
        if (onClickSuccess) return;
        
        onClickSuccess = true;

        onClickEvent?.Invoke();
        
        if(resetAfter) onClickSuccess = false;
    }

    /// <summary>
    /// Raised on every change, ticking and unticking alike.
    /// </summary>
    public void OnValueChanged(bool val)
    {
        if (onValueChangedEvent != null)
        {
            onValueChangedEvent.Invoke();
        }
    }

    public void OnSecondClick()
    {
        if (onSecondClickSuccess) return;
        
        onSecondClickSuccess = true;

        onSecondClickEvent?.Invoke();
        
        if(resetAfterSecond) onSecondClickSuccess = false;
    }
    
    /// <summary>
    /// Nothing clears this flag, so the event fires at most once per component instance.
    /// </summary>
    public void OnThirdClick()
    {
        if (onThirdClickSuccess) return;
        
        onThirdClickSuccess = true;

        onThirdClickEvent?.Invoke();
    }
    
    public void OnFourthClick()
    {
        if (onFourthClickSuccess) return;
        
        onFourthClickSuccess = true;

        onFourthClickEvent?.Invoke();
    }
    
    /// <summary>
    /// Like OnThirdClick, this fires its event at most once per component instance, as does
    /// OnSecondClickDouble.
    /// </summary>
    public void OnClickDouble()
    {
        if (onClickDoubleSuccess) return;
        
        onClickDoubleSuccess = true;

        onClickDoubleEvent?.Invoke();
    }
    
    public void OnSecondClickDouble()
    {
        if (onSecondClickDoubleSuccess) return;
        
        onSecondClickDoubleSuccess = true;

        onSecondClickDoubleEvent?.Invoke();
    }

    public void Disable()
    {
        gameObject.SetActive(false);
    }

    public string targetText;

    /// <summary>
    /// An empty targetText leaves descriptionText unchanged, so the existing text stays.
    /// </summary>
    public void ChangeText()
    {
        if (targetText.Length > 0)
        {
            descriptionText.text = targetText;
        }
    }

    /// <summary>
    /// Passes the edited text straight to the onInputValueChangedEvent listeners.
    /// </summary>
    public void OnInputChanged(string text)
    {
        onInputValueChangedEvent.Invoke(text);
    }
}
