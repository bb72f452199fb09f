/*
 * Turns a left-click into one timed sword attack. Update first runs down hit stop and camera
 * shake, then either drives the running attack or starts a new one after the stamina check.
 * BeginAttack stores the chosen AttackDefinition and target, disables movement, starts the
 * target's paired reaction and plays the animation. UpdateAttack then counts scaled time, turns
 * toward the target, calls Strike once inside the hit window and finally EndAttack, which restores
 * movement and the sword's socket. Strike passes the hit to the target, pushes nearby rigidbodies
 * and sets the timers that UpdateHitFeel later runs down. No click is read while isAttacking is
 * true, so attacks never overlap.
 */
using HolyBlade.Combat;
using HolyBlade.Enemies;
using UnityEngine;
using UnityEngine.InputSystem;

namespace HolyBlade.Player
{
    /// <summary>
    /// Sword attacks on the left mouse button: the normal attack, or against a target that can be
    /// finished the vertical and diagonal finishers in turn. Timings come from the AttackDefinition
    /// (no animation events), the strike lands once in the active window, and hit stop and camera
    /// shake run on unscaled time.
    /// </summary>
    public sealed class PlayerAttackController : MonoBehaviour
    {
        [Header("Ссылки")]
        [SerializeField]
        [Tooltip("Animator Галахада.")]
        private Animator animator;

        [SerializeField]
        [Tooltip("Компонент выбора цели.")]
        private PlayerTargetingController targeting;

        [SerializeField]
        [Tooltip("Компонент движения. Отключается на время атаки.")]
        private PlayerMovementCameraRelative movement;

        [SerializeField]
        [Tooltip("Выносливость Галахада. Если пусто, удары ничего не стоят.")]
        private PlayerStamina stamina;

        [Header("Меч")]
        [SerializeField]
        [Tooltip("Transform меча.")]
        private Transform sword;

        [SerializeField]
        [Tooltip("Сокет правой руки, в который меч переносится на время атаки.")]
        private Transform rightHandSocket;

        [SerializeField]
        [Tooltip("Сокет левой руки, в котором меч находится вне атаки.")]
        private Transform leftHandSocket;

        [Header("Атаки")]
        [SerializeField]
        [Tooltip("Обычный удар мечом. Не убивает, а оставляет цель на пороге добивания.")]
        private AttackDefinition normalAttack = AttackDefinition.Create(
            PlayerAttackKind.Normal, false, false, "Attack_Normal_01", "Hit_Normal_01", 34f, true, false,
            2.05f, 1.25f, 75f, 0.58f, 0.12f, 0.18f, 1.35f, true, 20f, null, true);

        [SerializeField]
        [Tooltip("Вертикальное добивание сверху вниз.")]
        private AttackDefinition verticalFinisher = AttackDefinition.Create(
            PlayerAttackKind.VerticalTopDown, true, false, "Finisher_Vertical_01", "Hit_Finisher_Vertical_01", 100f, false, true,
            2.3f, 1.15f, 90f, 0.72f, 0.14f, 0.3f, 1.8f, true, 24f, null, true);

        [SerializeField]
        [Tooltip("Диагональное добивание справа налево. Только по цели в состоянии добивания.")]
        private AttackDefinition diagonalFinisher = AttackDefinition.Create(
            PlayerAttackKind.DiagonalRightLeft, true, true, "Finisher_Diagonal_01", "Hit_Finisher_Diagonal_01", 100f, false, true,
            2.3f, 1.15f, 90f, 0.66f, 0.14f, 0.3f, 1.7f, true, 24f, null, true);

        [SerializeField]
        [Min(0f)]
        [Tooltip("Сколько выносливости стоит один удар.")]
        private float attackStaminaCost = 20f;

        private bool isAttacking;
        private AttackDefinition currentAttack;
        private TargetableEnemy attackTarget;
        private float attackTimer;
        private bool hasStruck;
        private int nextFinisherIndex;
        private float hitStopTimer;
        private float shakeTimer;
        private float shakeIntensity;
        private Transform shakenCamera;
        private Vector3 shakeOrigin;

        public bool IsAttacking => isAttacking;

        /// <summary>
        /// Fills any reference left empty in the inspector: the Animator from this object or its
        /// children, the others from this object only; if no stamina component is found, attacks
        /// stay free.
        /// </summary>
        private void Awake()
        {
            if (animator == null)
            {
                animator = GetComponentInChildren<Animator>();
            }

            if (targeting == null)
            {
                targeting = GetComponent<PlayerTargetingController>();
            }

            if (movement == null)
            {
                movement = GetComponent<PlayerMovementCameraRelative>();
            }

            if (stamina == null)
            {
                stamina = GetComponent<PlayerStamina>();
            }
        }

        private void Update()
        {
            UpdateHitFeel();

            if (isAttacking)
            {
                UpdateAttack();
                return;
            }

            Mouse mouse = Mouse.current;
            // Because of short-circuit order, TrySpend is reached only on a fresh press, so frames
            // without a click cost nothing, and a false result cancels the attack before any state
            // changes.
            if (mouse == null || !mouse.leftButton.wasPressedThisFrame || (stamina != null && !stamina.TrySpend(attackStaminaCost)))
            {
                return;
            }

            // Without a target the normal attack still plays, as a swing in the air.
            TargetableEnemy target = targeting != null ? targeting.CurrentTarget : null;
            BeginAttack(ChooseAttack(target), target);
        }

        private AttackDefinition ChooseAttack(TargetableEnemy target)
        {
            if (target == null || !target.CanBeFinished)
            {
                return normalAttack;
            }

            // Vertical and diagonal take turns; a finisher that needs the stunned target is skipped
            // for the other one, and the normal attack plays when both are skipped.
            for (int i = 0; i < 2; i++)
            {
                // Example: with nextFinisherIndex at 1 the diagonal is tried first; if it needs a
                // waiting target and the target is not waiting, the index moves to 2 and the
                // vertical is tried, leaving the index at 3. The index advances even for a skipped
                // finisher, and it is kept across attacks and targets.
                AttackDefinition finisher = nextFinisherIndex % 2 == 0 ? verticalFinisher : diagonalFinisher;
                nextFinisherIndex++;
                if (!finisher.RequiresFinisherReadyTarget || target.IsWaitingForExecution)
                {
                    return finisher;
                }
            }

            return normalAttack;
        }

        private void BeginAttack(AttackDefinition attack, TargetableEnemy target)
        {
            isAttacking = true;
            currentAttack = attack;
            attackTarget = target;
            attackTimer = 0f;
            hasStruck = false;

            if (movement != null)
            {
                movement.enabled = false;
            }

            if (target != null)
            {
                target.BeginPairedReaction(attack, transform);
            }

            PlayAttackAnimation(attack);

            // Movement stays disabled until EndAttack; the sword moves to the right hand only for
            // attacks that set this flag, and EndAttack reads the same flag to move it back to the
            // left hand.
            if (attack.AttachSwordToRightHand)
            {
                AttachSword(rightHandSocket);
            }
        }

        private void PlayAttackAnimation(AttackDefinition attack)
        {
            if (animator == null)
            {
                return;
            }

            // An empty state name falls back to the trigger name, so one string can serve as both.
            // A state on layer 0 wins and is cross-faded in fixed seconds; otherwise the trigger
            // is set only if the controller declares a parameter with that name, and with neither
            // nothing plays while the attack still runs on its timer.
            string stateName = string.IsNullOrEmpty(attack.PlayerAnimationStateName) ? attack.PlayerAnimationTrigger : attack.PlayerAnimationStateName;
            if (animator.HasState(0, Animator.StringToHash(stateName)))
            {
                animator.CrossFadeInFixedTime(stateName, attack.CrossFadeDuration);
                return;
            }

            foreach (AnimatorControllerParameter parameter in animator.parameters)
            {
                if (parameter.name == attack.PlayerAnimationTrigger)
                {
                    animator.SetTrigger(attack.PlayerAnimationTrigger);
                    return;
                }
            }
        }

        private void UpdateAttack()
        {
            // Time.deltaTime is 0 during the hit stop, so the attack pauses with it.
            attackTimer += Time.deltaTime;
            bool hasTarget = attackTarget != null && attackTarget.IsAlive;
            if (hasTarget)
            {
                FaceTarget();
            }

            // A strike needs a living target and a timer inside [HitMoment, HitMoment +
            // ActiveDuration], both ends included; hasStruck limits it to one per attack, and a
            // target never in reach during that window takes no hit.
            float activeEnd = currentAttack.HitMoment + currentAttack.ActiveDuration;
            if (!hasStruck && hasTarget && attackTimer >= currentAttack.HitMoment && attackTimer <= activeEnd && CanHitTarget())
            {
                Strike();
            }

            // The attack lasts until the later of TotalDuration and the active window plus
            // recovery; for example, HitMoment 0.3, ActiveDuration 0.1, RecoveryDuration 0.5 and
            // TotalDuration 0.8 give max(0.8, 0.9) = 0.9 seconds.
            if (attackTimer >= Mathf.Max(currentAttack.TotalDuration, activeEnd + currentAttack.RecoveryDuration))
            {
                EndAttack();
            }
        }

        private void FaceTarget()
        {
            Vector3 direction = Vector3.ProjectOnPlane(attackTarget.TargetPosition - transform.position, Vector3.up);
            // A flat direction with squared length under 0.001 (about 3 cm) is skipped, since
            // LookRotation needs a non-zero vector.
            if (direction.sqrMagnitude <= 0.001f)
            {
                return;
            }

            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(direction, Vector3.up), currentAttack.FaceTargetSpeed * Time.deltaTime);
        }

        private bool CanHitTarget()
        {
            Vector3 toTarget = Vector3.ProjectOnPlane(attackTarget.TargetPosition - transform.position, Vector3.up);
            Vector3 forward = Vector3.ProjectOnPlane(transform.forward, Vector3.up);
            // The first test is a flat cone: the target must be within HitDistance and within
            // HitAngle of forward on either side, so 75 covers 150 degrees in all. A target 1.5 m
            // away at 60 degrees passes a 2 m, 75-degree cone; one at 80 degrees does not.
            if (toTarget.magnitude <= currentAttack.HitDistance && Vector3.Angle(forward, toTarget) <= currentAttack.HitAngle)
            {
                return true;
            }

            // As a fallback, the full 3D distance from the hitbox sphere's center to the target
            // point is used, so a target just outside the cone can still be hit.
            return (attackTarget.TargetPosition - GetHitboxCenter()).magnitude <= currentAttack.HitRadius;
        }

        private Vector3 GetHitboxCenter()
        {
            return transform.position + transform.forward * currentAttack.HitForwardOffset + Vector3.up * currentAttack.HitHeight;
        }

        private void Strike()
        {
            hasStruck = true;

            // Snapping moves the player, not the target, to PairedDistance from the target's
            // transform on the ground plane and keeps the player's own height; it is skipped when
            // the two stand nearly on the same spot, where no direction exists.
            if (currentAttack.SnapToPairedDistance)
            {
                Vector3 targetPosition = attackTarget.transform.position;
                Vector3 away = Vector3.ProjectOnPlane(transform.position - targetPosition, Vector3.up);
                if (away.sqrMagnitude > 0.001f)
                {
                    Vector3 snapped = targetPosition + away.normalized * currentAttack.PairedDistance;
                    snapped.y = transform.position.y;
                    transform.position = snapped;
                }
            }

            attackTarget.ReceiveAttack(currentAttack, transform);

            // After the hit, so ragdoll bones and split pieces made by it are pushed too.
            Vector3 impulse = transform.forward * currentAttack.HitImpulse + Vector3.up * currentAttack.HitUpImpulse;
            // Here ~0 queries every layer and trigger colliders are left out; only colliders with
            // an attached Rigidbody receive the impulse.
            Collider[] colliders = Physics.OverlapSphere(GetHitboxCenter(), currentAttack.HitRadius, ~0, QueryTriggerInteraction.Ignore);
            foreach (Collider hitCollider in colliders)
            {
                if (hitCollider.attachedRigidbody != null)
                {
                    hitCollider.attachedRigidbody.AddForce(impulse, ForceMode.Impulse);
                }
            }

            if (currentAttack.HitStopDuration > 0f)
            {
                hitStopTimer = currentAttack.HitStopDuration;
                Time.timeScale = 0f;
            }

            Camera view = Camera.main;
            if (view != null && currentAttack.CameraShakeDuration > 0f)
            {
                // A shake already running keeps its origin, so the camera returns to where it was.
                if (shakeTimer <= 0f)
                {
                    shakenCamera = view.transform;
                    shakeOrigin = shakenCamera.localPosition;
                }

                shakeTimer = currentAttack.CameraShakeDuration;
                shakeIntensity = currentAttack.CameraShakeIntensity;
            }
        }

        /// <summary>
        /// Counts on unscaled time because scaled delta is zero during hit stop; when the stop
        /// timer crosses zero, the time scale is set back to 1. The shake jitters the stored camera
        /// transform around shakeOrigin within a sphere of radius shakeIntensity, and in the frame
        /// the timer runs out it puts the camera back exactly on the origin.
        /// </summary>
        private void UpdateHitFeel()
        {
            if (hitStopTimer > 0f)
            {
                hitStopTimer -= Time.unscaledDeltaTime;
                if (hitStopTimer <= 0f)
                {
                    Time.timeScale = 1f;
                }
            }

            if (shakeTimer > 0f)
            {
                shakeTimer -= Time.unscaledDeltaTime;
                shakenCamera.localPosition = shakeTimer > 0f ? shakeOrigin + Random.insideUnitSphere * shakeIntensity : shakeOrigin;
            }
        }

        private void EndAttack()
        {
            isAttacking = false;

            if (movement != null)
            {
                movement.enabled = true;
            }

            if (currentAttack.AttachSwordToRightHand)
            {
                AttachSword(leftHandSocket);
            }

            currentAttack = null;
            attackTarget = null;
        }

        private void AttachSword(Transform socket)
        {
            if (sword == null || socket == null)
            {
                return;
            }

            // Reparenting with worldPositionStays false and then zeroing the local pose puts the
            // sword exactly on the socket's origin and axes; a missing sword or socket leaves the
            // sword where it is.
            sword.SetParent(socket, false);
            sword.localPosition = Vector3.zero;
            sword.localRotation = Quaternion.identity;
        }
    }
}
