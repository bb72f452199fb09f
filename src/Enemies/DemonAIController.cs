/*
 * Runs one demon's fight loop each frame. While its enemy profile is missing, dead or waiting for
 * execution, it cancels any swing and does nothing else. Otherwise it sits out a stun, advances a
 * running swing, or turns and walks toward the player until it reaches attack range. At that range
 * it asks EnemyAttackCoordinator, which all demons share, for a slot, and every path that ends a
 * swing releases that slot. A swing is timed by attackTimer alone, whatever the animation does.
 */
using HolyBlade.Player;
using UnityEngine;

namespace HolyBlade.Enemies
{
    /// <summary>
    /// Простой ИИ демона: замечает Галахада, подходит к нему и бьёт, когда координатор атак даёт
    /// свободный слот. Попадание по демону прерывает атаку и ненадолго оглушает его.
    /// </summary>
    public sealed class DemonAIController : MonoBehaviour
    {
        [Header("Ссылки")]
        [SerializeField]
        [Tooltip("Боевой профиль этого демона. Если пусто, берётся с этого объекта.")]
        private TargetableEnemy enemy;

        [SerializeField]
        [Tooltip("Здоровье Галахада. Если пусто, ищется в сцене.")]
        private PlayerHealth player;

        [SerializeField]
        [Tooltip("Animator демона.")]
        private Animator animator;

        [SerializeField]
        [Tooltip("CharacterController демона. Если его нет, демон двигает transform напрямую.")]
        private CharacterController characterController;

        [Header("Движение")]
        [SerializeField]
        [Min(0f)]
        [Tooltip("Дистанция, на которой демон замечает Галахада.")]
        private float detectionRange = 14f;

        [SerializeField]
        [Min(0f)]
        [Tooltip("Скорость шага к Галахаду, метров в секунду.")]
        private float moveSpeed = 2.2f;

        [SerializeField]
        [Min(0f)]
        [Tooltip("Скорость разворота к Галахаду, градусов в секунду.")]
        private float turnSpeed = 540f;

        [Header("Атака")]
        [SerializeField]
        [Tooltip("Trigger атаки в Animator демона.")]
        private string attackTrigger = "Attack_01";

        [SerializeField]
        [Min(0.1f)]
        [Tooltip("Дистанция, с которой демон начинает атаку и перестаёт подходить.")]
        private float attackRange = 1.6f;

        [SerializeField]
        [Min(0.1f)]
        [Tooltip("Дальность удара в момент попадания: если Галахад отошёл дальше, удар промахивается.")]
        private float attackReach = 2.1f;

        [SerializeField]
        [Min(0f)]
        [Tooltip("Урон одного удара демона.")]
        private float attackDamage = 12f;

        [SerializeField]
        [Min(0f)]
        [Tooltip("Через сколько секунд после начала атаки наступает момент попадания.")]
        private float attackHitMoment = 0.5f;

        [SerializeField]
        [Min(0.05f)]
        [Tooltip("Полная длительность атаки, после которой слот атаки освобождается.")]
        private float attackDuration = 1.2f;

        [Header("Очередь атак")]
        [SerializeField]
        [Min(1)]
        [Tooltip("Сколько демонов могут атаковать Галахада одновременно.")]
        private int maxSimultaneousAttackers = 1;

        [SerializeField]
        [Min(0f)]
        [Tooltip("Минимальная общая пауза перед следующей атакой любого демона.")]
        private float minGlobalPause = 0.6f;

        [SerializeField]
        [Min(0f)]
        [Tooltip("Максимальная общая пауза перед следующей атакой любого демона.")]
        private float maxGlobalPause = 1.4f;

        [Header("Реакция на удар")]
        [SerializeField]
        [Min(0f)]
        [Tooltip("Сколько секунд демон оглушён после попадания по нему.")]
        private float hitStunDuration = 0.45f;

        /// <summary>
        /// True exactly while this demon holds a coordinator slot. StartAttack runs only after
        /// TryReserve succeeds, and both UpdateAttack and CancelAttack release the slot when they
        /// clear this flag.
        /// </summary>
        private bool isAttacking;
        private bool attackHitDone;
        private float attackTimer;
        /// <summary>
        /// While this is positive, Update only decrements it and returns, so a stunned demon
        /// neither moves nor starts a swing.
        /// </summary>
        private float stunTimer;

        private void Awake()
        {
            ResolveReferences();
        }

        private void OnDisable()
        {
            // Disabling releases any held slot, so the other demons are not blocked by one that no
            // longer updates.
            CancelAttack();
        }

        private void Update()
        {
            // Resolved every frame while missing, since a builder may add the player or the enemy
            // component after this one.
            ResolveReferences();
            // The slot is released the moment the demon dies or starts waiting for execution, even
            // mid-swing. CancelAttack returns at once when no swing is running.
            if (enemy == null || !enemy.IsAlive || enemy.IsWaitingForExecution)
            {
                CancelAttack();
                return;
            }

            if (stunTimer > 0f)
            {
                stunTimer -= Time.deltaTime;
                return;
            }

            // A running swing always finishes, wherever the player goes, and the demon neither
            // turns nor moves during it.
            if (isAttacking)
            {
                UpdateAttack();
                return;
            }

            if (player == null)
            {
                return;
            }

            // Distance here ignores height, while the hit check in UpdateAttack uses full 3D
            // distance.
            var toPlayer = Vector3.ProjectOnPlane(player.transform.position - transform.position, Vector3.up);
            var distance = toPlayer.magnitude;
            // The lower bound keeps the division and LookRotation below from receiving a zero
            // vector when the demon stands on the player.
            if (distance > detectionRange || distance <= 0.001f)
            {
                return;
            }

            var direction = toPlayer / distance;
            // Turning is capped per frame: 540°/s at 1/60 s allows 9° a frame.
            transform.rotation = Quaternion.RotateTowards(
                transform.rotation,
                Quaternion.LookRotation(direction, Vector3.up),
                turnSpeed * Time.deltaTime);

            // At 60 fps with moveSpeed 2.2 a full step is about 0.037 m. At distance 1.62 the step
            // is cut to 0.02, so the demon ends exactly at 1.6.
            if (distance > attackRange)
            {
                // The step never overshoots the attack range, so the demon stops at it.
                Move(direction * Mathf.Min(moveSpeed * Time.deltaTime, distance - attackRange));
                return;
            }

            // Inside attack range the request repeats every frame until a slot is granted, passing
            // this demon's limit and pause range each time.
            if (EnemyAttackCoordinator.TryReserve(this, maxSimultaneousAttackers, minGlobalPause, maxGlobalPause))
            {
                StartAttack();
            }
        }

        public void InterruptForHit()
        {
            CancelAttack();
            // Each hit restarts the stun at its full length instead of adding to what remains.
            stunTimer = hitStunDuration;
        }

        /// <summary>
        /// Only empty references are filled, so assigned ones are kept. The player is searched for
        /// in the whole scene each frame until one exists.
        /// </summary>
        private void ResolveReferences()
        {
            if (enemy == null)
            {
                enemy = GetComponent<TargetableEnemy>();
            }

            if (player == null)
            {
                player = FindFirstObjectByType<PlayerHealth>();
            }

            if (animator == null)
            {
                animator = GetComponentInChildren<Animator>();
            }

            if (characterController == null)
            {
                characterController = GetComponent<CharacterController>();
            }
        }

        private void Move(Vector3 step)
        {
            // A disabled controller, such as one the ragdoll has switched off, falls back to
            // moving the transform directly.
            if (characterController != null && characterController.enabled)
            {
                characterController.Move(step);
            }
            else
            {
                transform.position += step;
            }
        }

        private void StartAttack()
        {
            isAttacking = true;
            attackHitDone = false;
            attackTimer = 0f;
            // Without this trigger the swing still runs on its timer and can still deal damage.
            if (HasAnimatorParameter(attackTrigger))
            {
                animator.SetTrigger(attackTrigger);
            }
        }

        private void UpdateAttack()
        {
            attackTimer += Time.deltaTime;
            if (!attackHitDone && attackTimer >= attackHitMoment)
            {
                // The hit lands once per attack and only if the player is still within reach.
                attackHitDone = true;
                if (player != null && Vector3.Distance(player.transform.position, transform.position) <= attackReach)
                {
                    player.TakeDamage(attackDamage);
                }
            }

            // Release comes after the hit check in the same frame. With the defaults, damage is
            // checked once attackTimer passes 0.5 s and the slot is freed at 1.2 s.
            if (attackTimer >= attackDuration)
            {
                isAttacking = false;
                EnemyAttackCoordinator.Release(this);
            }
        }

        private void CancelAttack()
        {
            // This guard keeps calls from Update or OnDisable from releasing a slot this demon
            // never held.
            if (!isAttacking)
            {
                return;
            }

            isAttacking = false;
            EnemyAttackCoordinator.Release(this);
            // A trigger not yet consumed would otherwise start the cancelled swing later.
            if (HasAnimatorParameter(attackTrigger))
            {
                animator.ResetTrigger(attackTrigger);
            }
        }

        /// <summary>
        /// Scans animator.parameters by name, so a trigger is only set or reset on an Animator that
        /// declares it. A missing Animator or a blank name gives false.
        /// </summary>
        private bool HasAnimatorParameter(string parameterName)
        {
            if (animator == null || string.IsNullOrWhiteSpace(parameterName))
            {
                return false;
            }

            var parameters = animator.parameters;
            for (var i = 0; i < parameters.Length; i++)
            {
                if (parameters[i].name == parameterName)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
