// Stand-in for the traffic package's player-car input (GleyTrafficSystem.UIInput), which the player's car adds
// while it is driven: throttle from the Vertical axis, steering from the Horizontal axis and the
// brake on Space.
using UnityEngine;

namespace GleyTrafficSystem
{
    public class UIInput : MonoBehaviour
    {
        /// <summary>
        /// Readies the input and answers it, as the car keeps it.
        /// </summary>
        public UIInput Initializ()
        {
            return this;
        }

        public float GetVerticalInput()
        {
            return Input.GetAxis("Vertical");
        }

        public float GetHorizontalInput()
        {
            return Input.GetAxis("Horizontal");
        }

        public bool GetBrakeInput()
        {
            return Input.GetKey(KeyCode.Space);
        }
    }
}
