/*
 * A Button subclass in the traffic namespace that adds nothing to Unity's Button.
 */
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace GleyTrafficSystem
{
    public class UIButton : Button
    {
    }
}
