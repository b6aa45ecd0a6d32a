// Stand-in for the Easy Build System circular building menu add-on (UICircularBuildingMenu): the
// game only asks whether it is open; here nothing opens it.
using UnityEngine;

namespace EasyBuildSystem.Packages.Addons.CircularBuildingMenu
{
    public class UICircularBuildingMenu : MonoBehaviour
    {
        public bool IsOpened;
    }
}
