// Stand-in for the Easy Build System first-person demo controller as the game uses it
// (Demo_FirstPersonController): walks the player's CharacterController with the Horizontal and
// Vertical axes along where the body faces, under gravity.
using UnityEngine;

namespace EasyBuildSystem.Examples.Bases.Scripts.FirstPerson
{
    public class Demo_FirstPersonController : MonoBehaviour
    {
        public static Demo_FirstPersonController instance;

        const float WalkSpeed = 4f;

        CharacterController m_Controller;
        float m_FallSpeed;

        private void Awake()
        {
            instance = this;
        }

        private void Update()
        {
            if (m_Controller == null)
            {
                m_Controller = GetComponent<CharacterController>();
            }
            if (m_Controller == null || !m_Controller.enabled)
            {
                return;
            }

            Vector3 move = transform.right * Input.GetAxis("Horizontal") + transform.forward * Input.GetAxis("Vertical");
            move.y = 0;
            move = Vector3.ClampMagnitude(move, 1) * WalkSpeed;

            m_FallSpeed = m_Controller.isGrounded ? 0 : m_FallSpeed + Physics.gravity.y * Time.deltaTime;
            move.y = m_FallSpeed;
            m_Controller.Move(move * Time.deltaTime);
        }
    }
}
