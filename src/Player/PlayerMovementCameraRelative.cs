/*
 * Moves the character each frame from W A S D in the main camera's ground plane and turns it
 * toward the direction of travel. It moves through a CharacterController when one is set or found,
 * and otherwise moves the transform directly.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace HolyBlade.Player
{
    /// <summary>
    /// Runs on W A S D relative to the main camera's view on the ground and turns Galahad toward
    /// the motion. The attack controller disables this component while an attack plays.
    /// </summary>
    public sealed class PlayerMovementCameraRelative : MonoBehaviour
    {
        [Header("Ссылки")]
        [SerializeField]
        [Tooltip("CharacterController Галахада. Если пусто, двигается сам Transform.")]
        private CharacterController characterController;

        [Header("Движение")]
        [SerializeField]
        [Min(0f)]
        [Tooltip("Скорость бега в метрах в секунду.")]
        private float moveSpeed = 4.5f;

        [SerializeField]
        [Min(0f)]
        [Tooltip("Скорость разворота Галахада к направлению движения.")]
        private float turnSpeed = 12f;

        /// <summary>
        /// Returns true whenever any movement key is held, even when W and S cancel out and Update
        /// then moves nothing.
        /// </summary>
        public bool HasMoveInput
        {
            get
            {
                Keyboard keyboard = Keyboard.current;
                return keyboard != null
                    && (keyboard.wKey.isPressed || keyboard.aKey.isPressed || keyboard.sKey.isPressed || keyboard.dKey.isPressed);
            }
        }

        private void Awake()
        {
            if (characterController == null)
            {
                characterController = GetComponent<CharacterController>();
            }
        }

        private void Update()
        {
            Keyboard keyboard = Keyboard.current;
            if (keyboard == null)
            {
                return;
            }

            // Each axis is -1, 0 or 1, and opposite keys cancel to 0.
            float right = (keyboard.dKey.isPressed ? 1f : 0f) - (keyboard.aKey.isPressed ? 1f : 0f);
            float forward = (keyboard.wKey.isPressed ? 1f : 0f) - (keyboard.sKey.isPressed ? 1f : 0f);
            if (right == 0f && forward == 0f)
            {
                return;
            }

            // Without a camera the keys follow the world axes.
            Camera view = Camera.main;
            Vector3 viewForward = view != null ? Vector3.ProjectOnPlane(view.transform.forward, Vector3.up).normalized : Vector3.forward;
            Vector3 viewRight = view != null ? Vector3.ProjectOnPlane(view.transform.right, Vector3.up).normalized : Vector3.right;
            // Normalizing keeps diagonal movement from being faster: W and D give (1, 1), scaled
            // to about 0.707 per axis. For example, at moveSpeed 4.5 and a 0.02 s frame the step
            // is 0.09 m.
            Vector3 direction = (viewForward * forward + viewRight * right).normalized;
            Vector3 motion = direction * moveSpeed * Time.deltaTime;

            if (characterController != null)
            {
                characterController.Move(motion);
            }
            else
            {
                transform.position += motion;
            }

            // Turning happens only while moving, so the character keeps its facing once the keys
            // are released; turnSpeed * deltaTime is the Slerp fraction per frame.
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(direction, Vector3.up), turnSpeed * Time.deltaTime);
        }
    }
}
