// Stand-in for the Easy Build System demo free camera (Demo_FreeCamera), which the admin panel
// switches on instead of the first-person scripts: flies the object along the camera's view with
// the Horizontal and Vertical axes, speedMultiplier times faster.
using UnityEngine;

namespace EasyBuildSystem.Examples.Bases.Scripts
{
    public class Demo_FreeCamera : MonoBehaviour
    {
        public float speedMultiplier = 1f;

        const float Speed = 10f;

        private void Update()
        {
            Transform view = Camera.main ? Camera.main.transform : transform;
            Vector3 move = view.right * Input.GetAxis("Horizontal") + view.forward * Input.GetAxis("Vertical");
            transform.position += Vector3.ClampMagnitude(move, 1) * Speed * speedMultiplier * Time.deltaTime;
        }
    }
}
