/*
 * Feeds player locomotion into the Animator each frame. Update decides whether a run may be shown:
 * the movement component is active, there is movement input, and no attack is in progress. It
 * writes that decision as a damped float aiming at 1 or 0 and as a bool. Any parameter name the
 * Animator controller does not define is skipped. Missing references are filled in Awake from this
 * object or its children; without an animator or movement component, nothing is written.
 */
using UnityEngine;

namespace HolyBlade.Player
{
    public sealed class PlayerAnimationDriver : MonoBehaviour
    {
        [Header("Ссылки")]
        [SerializeField]
        [Tooltip("Animator Галахада.")]
        private Animator animator;

        [SerializeField]
        [Tooltip("Компонент движения игрока.")]
        private PlayerMovementCameraRelative movement;

        [SerializeField]
        [Tooltip("Контроллер атак игрока. Нужен, чтобы не включать бег во время постановочной атаки.")]
        private PlayerAttackController attackController;

        [Header("Параметры Animator")]
        [SerializeField]
        [Tooltip("Float-параметр скорости бега.")]
        private string runSpeedParameter = "RunSpeed";

        [SerializeField]
        [Tooltip("Bool-параметр движения.")]
        private string isMovingParameter = "IsMoving";

        /// <summary>
        /// Damp time in seconds passed to SetFloat. Larger values make RunSpeed approach its target
        /// more slowly; 0 sets it at once.
        /// </summary>
        [SerializeField]
        [Min(0f)]
        [Tooltip("Сглаживание параметра RunSpeed.")]
        private float runSpeedDamping = 0.12f;

        private void Awake()
        {
            if (animator == null)
            {
                // Searches this object and its children, so the Animator can sit on a child model.
                animator = GetComponentInChildren<Animator>();
            }

            if (movement == null)
            {
                movement = GetComponent<PlayerMovementCameraRelative>();
            }

            if (attackController == null)
            {
                attackController = GetComponent<PlayerAttackController>();
            }
        }

        private void Update()
        {
            if (animator == null || movement == null)
            {
                return;
            }

            // A missing attack controller counts as never attacking. The decision comes from
            // input, not from actual velocity, so a blocked player with input still shows running.
            bool canShowRun = movement.isActiveAndEnabled && (attackController == null || !attackController.IsAttacking) && movement.HasMoveInput;

            if (HasAnimatorParameter(runSpeedParameter))
            {
                // The damped call eases the value over frames. Releasing input makes RunSpeed fall
                // gradually from 1 toward 0 instead of dropping at once.
                animator.SetFloat(runSpeedParameter, canShowRun ? 1f : 0f, runSpeedDamping, Time.deltaTime);
            }

            if (HasAnimatorParameter(isMovingParameter))
            {
                // The bool switches immediately, so for a few frames it can disagree with the
                // still-damping float.
                animator.SetBool(isMovingParameter, canShowRun);
            }
        }

        /// <summary>
        /// Lets renamed or removed parameters be skipped quietly instead of the Animator warning
        /// every frame. Blank names count as missing.
        /// </summary>
        private bool HasAnimatorParameter(string parameterName)
        {
            if (string.IsNullOrWhiteSpace(parameterName))
            {
                return false;
            }

            // Linear scan over all controller parameters, done twice per frame.
            foreach (AnimatorControllerParameter parameter in animator.parameters)
            {
                if (parameter.name == parameterName)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
