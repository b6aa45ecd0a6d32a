using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace MibeRia
{
    /// <summary>
    /// Plain subclass of the UI Button with no added behaviour.
    /// </summary>
    public class UIButton : Button
    {
    }
}
