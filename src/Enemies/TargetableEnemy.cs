/*
 * Runs one enemy's combat life: health, hit reactions, a stunned state that waits for a finisher,
 * and death by mesh split, ragdoll or a plain rigidbody, with blood effects along the way.
 * Incoming hits enter through ReceiveAttack or ReceiveAreaDamage, which lower currentHealth and
 * then play a hit reaction, enter the execution-ready state or die. Finisher and dismember attacks
 * skip health entirely and go to DieByAttack, which picks a cut plane for DieBySplit. Update
 * drains health while bleedingTimer runs, and that drain can also push the enemy into the
 * execution-ready state. Awake must run before any damage, because it fills currentHealth and
 * resolves the references every path uses.
 */
using HolyBlade.Combat;
using HolyBlade.Player;
using UnityEngine;

namespace HolyBlade.Enemies
{
    /// <summary>
    /// Минимальный боевой профиль врага для первого рабочего боя.
    /// Хранит здоровье, диапазон добивания и срез врага для UI, но не завязан на сцену напрямую.
    /// </summary>
    public sealed class TargetableEnemy : MonoBehaviour
    {
        [Header("Ссылки")]
        [SerializeField] [Tooltip("Имя врага для UI цели.")] private string enemyDisplayName = "Демон";
        /// <summary>
        /// Filled from the first Animator in the children when left empty; every trigger and
        /// cross-fade call returns early while it is null.
        /// </summary>
        [SerializeField] [Tooltip("Animator врага. Нужен для синхронной реакции на удар.")] private Animator animator;
        /// <summary>
        /// Read by TargetPosition; when empty, the aim point is prototypeBodyCenter in this
        /// object's local space.
        /// </summary>
        [SerializeField] [Tooltip("Точка, в которую смотрит автозахват цели. Если пусто, используется центр тела.")] private Transform targetPoint;
        /// <summary>
        /// Its renderers give the bounds used for the cut center and the blood points, and they are
        /// switched off after a successful split.
        /// </summary>
        [SerializeField] [Tooltip("Визуальный корень врага, который скрывается после прототипного разруба.")] private GameObject visualRoot;
        /// <summary>
        /// When left empty, Awake fills this with every active collider under the enemy; all of
        /// them are disabled at death so the body stops being a target.
        /// </summary>
        [SerializeField] [Tooltip("Коллайдеры цели, которые отключаются после смерти.")] private Collider[] collidersToDisableOnDeath;
        /// <summary>
        /// Tried first on a dismembering kill; if it returns false, prototype pieces or a ragdoll
        /// fall take over.
        /// </summary>
        [SerializeField] [Tooltip("Компонент, который пытается разрубить настоящий Mesh врага на две половины.")] private EnemyVerticalMeshSplitter verticalMeshSplitter;
        [SerializeField] [Tooltip("Runtime-ragdoll рига демона для физической смерти.")] private DemonRagdollController ragdollController;

        [Header("Анимации")]
        [SerializeField] [Tooltip("Если точного триггера реакции нет, пробовать обычные реакции попадания.")] private bool useGenericHitTriggerFallback = true;
        [SerializeField] [Tooltip("Trigger первого получения урона в Animator врага.")] private string hit01Trigger = "Hit_01";
        [SerializeField] [Tooltip("Trigger второго получения урона в Animator врага.")] private string hit02Trigger = "Hit_02";
        [SerializeField] [Tooltip("Trigger входа в состояние добивания.")] private string executionInTrigger = "Execution_In";
        /// <summary>
        /// Looked up on layer 0, first as "Base Layer." plus this name and then as the bare name;
        /// the trigger is used only when neither is found.
        /// </summary>
        [SerializeField] [Tooltip("State входа в состояние добивания. Если есть в Animator, используется CrossFade, чтобы stun не терялся.")] private string executionInStateName = "Demon_Execution_In";
        /// <summary>
        /// Passed to CrossFadeInFixedTime, so it is in seconds rather than a fraction of the clip.
        /// </summary>
        [SerializeField] [Range(0f, 0.25f)] [Tooltip("Длительность перехода в анимацию оглушения.")] private float executionCrossFadeDuration = 0.08f;

        [Header("Здоровье")]
        [SerializeField] [Min(1f)] [Tooltip("Максимальное здоровье цели.")] private float maxHealth = 100f;
        /// <summary>
        /// Health at or below this makes CanBeFinished true, and clamped damage stops here.
        /// Example: 100 health, a clamped hit of 90 leaves 25 and enters the execution-ready state.
        /// </summary>
        [SerializeField] [Min(0f)] [Tooltip("Если здоровье ниже или равно этому значению, появляется добивание.")] private float finisherHealthThreshold = 25f;
        /// <summary>
        /// When off, health can reach zero from ordinary damage, and neither damage nor bleeding
        /// ever enters the execution-ready state.
        /// </summary>
        [SerializeField] [Tooltip("Обычные удары не убивают цель, а оставляют её на пороге добивания.")] private bool keepAliveForFinisher = true;

        [Header("Обычная смерть")]
        [SerializeField] [Tooltip("При смерти без разруба тело падает простым Rigidbody.")] private bool useSimpleRigidbodyDeath = true;
        /// <summary>
        /// Also the lower bound of the fall impulse on split deaths, since DieBySplit takes the
        /// larger of this and splitImpulse.
        /// </summary>
        [SerializeField] [Min(0f)] [Tooltip("Сила отталкивания тела при смерти без разруба.")] private float deathFallImpulse = 2.4f;
        /// <summary>
        /// Capped at MaximumDeathUpImpulse before it reaches the ragdoll, so the default 0.45
        /// arrives as 0.035.
        /// </summary>
        [SerializeField] [Min(0f)] [Tooltip("Вертикальная добавка к импульсу падения.")] private float deathUpImpulse = 0.45f;
        [SerializeField] [Min(0.1f)] [Tooltip("Масса тела при простой физической смерти.")] private float deathBodyMass = 2.6f;

        [Header("Прототип разруба")]
        [SerializeField] [Tooltip("Создавать временные простые половины тела, если ещё нет готовых разрубленных мешей.")] private bool spawnPrototypePieces;
        [SerializeField] [Tooltip("Левая половина для вертикального разруба. Если пусто, создаётся куб-прототип.")] private GameObject verticalLeftPiecePrefab;
        [SerializeField] [Tooltip("Правая половина для вертикального разруба. Если пусто, создаётся куб-прототип.")] private GameObject verticalRightPiecePrefab;
        /// <summary>
        /// Also the fallback aim point and the center of the capsule added for a plain rigidbody
        /// death.
        /// </summary>
        [SerializeField] [Tooltip("Локальный центр тела для прототипного разруба.")] private Vector3 prototypeBodyCenter = new Vector3(0f, 1f, 0f);
        /// <summary>
        /// Shared sizing: split piece dimensions, capsule height and radius, cut blood spacing and
        /// the fallback bounds when no renderer exists.
        /// </summary>
        [SerializeField] [Tooltip("Размер тела для временных половин разруба.")] private Vector3 prototypeBodySize = new Vector3(0.75f, 1.75f, 0.36f);
        [SerializeField] [Min(0f)] [Tooltip("Сила мягкого распада половин после разруба.")] private float splitImpulse = 0.55f;
        [SerializeField] [Min(0f)] [Tooltip("Вертикальный импульс половин после разруба.")] private float splitUpImpulse = 0.02f;
        /// <summary>
        /// Example: visual bounds from y = 0 to y = 2 put the cut center at 1.04 with the default
        /// 0.52.
        /// </summary>
        [SerializeField] [Range(0.35f, 0.7f)] [Tooltip("Высота центра плоскости разруба относительно визуального bounds демона.")] private float splitCenterHeight01 = 0.52f;
        /// <summary>
        /// Passed to the splitter and to every blood puddle spawned here.
        /// </summary>
        [SerializeField] [Min(0f)] [Tooltip("Сколько секунд живут лужи крови от разруба. Части тела не исчезают, если это выключено в splitter.")] private float pieceLifetime = 28f;

        [Header("Кровь")]
        [SerializeField] [Tooltip("Префаб частиц крови. Если пусто, используется прототипная кровь.")] private ParticleSystem bloodBurstPrefab;
        [SerializeField] [Tooltip("Префаб частиц кровотечения. Если пусто, используется процедурное кровотечение.")] private ParticleSystem bloodBleedingPrefab;
        [SerializeField] [Tooltip("Префаб частиц лужи крови. Если пусто, используется процедурная лужа.")] private ParticleSystem bloodPuddlePrefab;
        [SerializeField] [Tooltip("Включить длительное кровотечение после попаданий и добивания.")] private bool enableBleeding = true;
        /// <summary>
        /// When off, bleeding stops at a floor above zero; see UpdateBleedingDamage.
        /// </summary>
        [SerializeField] [Tooltip("Если включено, кровотечение может само добить врага до смерти.")] private bool bleedingCanKill;
        [SerializeField] [Min(0.01f)] [Tooltip("Размер всплесков крови на линии разруба.")] private float bloodScale = 0.55f;
        /// <summary>
        /// Each duration both spawns an effect of that length and extends bleedingTimer to at least
        /// that many seconds.
        /// </summary>
        [SerializeField] [Min(0.1f)] [Tooltip("Сколько секунд демон кровоточит после обычного попадания.")] private float hitBleedingDuration = 4.5f;
        [SerializeField] [Min(0.1f)] [Tooltip("Сколько секунд демон кровоточит в состоянии добивания.")] private float executionBleedingDuration = 12f;
        [SerializeField] [Min(0.1f)] [Tooltip("Сколько секунд остаётся кровотечение после смертельного удара.")] private float deathBleedingDuration = 6f;
        [SerializeField] [Min(0.1f)] [Tooltip("Сколько секунд кровоточат отдельные части тела после разруба.")] private float splitPartBleedingDuration = 8f;
        [SerializeField] [Min(0.01f)] [Tooltip("Радиус лужи крови под телом.")] private float bloodPuddleRadius = 0.9f;
        /// <summary>
        /// Applied per frame as this rate times Time.deltaTime while bleedingTimer is positive.
        /// </summary>
        [SerializeField] [Min(0f)] [Tooltip("Сколько здоровья в секунду теряет враг от активного кровотечения.")] private float bleedingDamagePerSecond = 2f;
        /// <summary>
        /// Fraction used both for the height of the fallback bleed point on the bounds and for the
        /// ray origin above the attacker.
        /// </summary>
        [SerializeField] [Range(0.1f, 0.95f)] [Tooltip("Высота точки кровотечения относительно тела: 0 низ, 1 верх.")] private float bleedingHeight01 = 0.55f;
        /// <summary>
        /// Distance the blood point is shifted along the blood normal from the surface point found.
        /// </summary>
        [SerializeField] [Min(0f)] [Tooltip("Смещение точки кровотечения наружу от поверхности тела.")] private float bleedingSurfaceOffset = 0.035f;

        [Header("Прототипный материал разруба")]
        [SerializeField] [Tooltip("Цвет временных половин тела со стороны разреза.")] private Color prototypeCutColor = new Color(0.22f, 0.015f, 0.01f, 1f);

        /// <summary>
        /// Set to maxHealth in Awake and only lowered afterwards; no code here raises it.
        /// </summary>
        private float currentHealth;
        /// <summary>
        /// Set by both death paths and never cleared, so every damage entry point ignores the enemy
        /// afterwards.
        /// </summary>
        private bool isDead;
        /// <summary>
        /// The stunned state that waits for a finisher; while set, hit reactions are skipped and
        /// ordinary damage has no health floor.
        /// </summary>
        private bool isWaitingForExecution;
        /// <summary>
        /// Its parity picks Hit_01 (even) or Hit_02 (odd); it grows only when both triggers exist.
        /// </summary>
        private int nextHitReactionIndex;
        /// <summary>
        /// Remaining bleeding seconds, always the longest duration requested so far, counted down
        /// in Update.
        /// </summary>
        private float bleedingTimer;
        /// <summary>
        /// Cached in Awake and fetched again on demand when damage arrives; disabled on any death
        /// that reaches the physics or split code.
        /// </summary>
        private DemonAIController aiController;
        /// <summary>
        /// Caps the upward impulse handed to the ragdoll so a dying body is only lifted slightly.
        /// </summary>
        private const float MaximumDeathUpImpulse = 0.035f;
        /// <summary>
        /// Caps the upward impulse on split pieces; the default splitUpImpulse of 0.02 passes
        /// through unchanged.
        /// </summary>
        private const float MaximumSplitUpImpulse = 0.025f;

        /// <summary>
        /// Falls back to the GameObject name when the configured name is empty or whitespace.
        /// </summary>
        public string DisplayName => string.IsNullOrWhiteSpace(enemyDisplayName) ? gameObject.name : enemyDisplayName;
        /// <summary>
        /// Also false while the component or its GameObject is inactive, so a disabled enemy cannot
        /// be targeted or finished.
        /// </summary>
        public bool IsAlive => !isDead && isActiveAndEnabled;
        /// <summary>
        /// True either in the stunned state or at any health at or below the threshold, even if the
        /// stunned state was never entered.
        /// </summary>
        public bool CanBeFinished => IsAlive && (isWaitingForExecution || currentHealth <= finisherHealthThreshold);
        public bool IsWaitingForExecution => IsAlive && isWaitingForExecution;
        public float CurrentHealth => currentHealth;
        public float MaxHealth => maxHealth;
        /// <summary>
        /// Example: 25 of 100 gives 0.25; the clamp keeps the value within 0 to 1.
        /// </summary>
        public float NormalizedHealth => maxHealth <= 0f ? 0f : Mathf.Clamp01(currentHealth / maxHealth);
        /// <summary>
        /// World-space aim point used by targeting, by the blood raycast and as the center of the
        /// fallback bounds.
        /// </summary>
        public Vector3 TargetPosition => targetPoint != null
            ? targetPoint.position
            : transform.TransformPoint(prototypeBodyCenter);

        /// <summary>
        /// Resolves empty references and sets full health; the references it fills are read by
        /// every later path.
        /// </summary>
        private void Awake()
        {
            currentHealth = maxHealth;

            if (animator == null)
            {
                animator = GetComponentInChildren<Animator>();
            }

            if (visualRoot == null)
            {
                // The whole enemy is the visual root, so a mesh beside the first one is cut and
                // hidden too.
                visualRoot = gameObject;
            }

            if (collidersToDisableOnDeath == null || collidersToDisableOnDeath.Length == 0)
            {
                // Called without the include-inactive flag, so colliders on inactive children are
                // not collected.
                collidersToDisableOnDeath = GetComponentsInChildren<Collider>();
            }

            if (verticalMeshSplitter == null)
            {
                // Looked up on this GameObject only, unlike the Animator, which is searched in the
                // children.
                verticalMeshSplitter = GetComponent<EnemyVerticalMeshSplitter>();
            }

            if (ragdollController == null)
            {
                ragdollController = GetComponent<DemonRagdollController>();
            }

            // Cached here so damage and split deaths can interrupt or disable the AI without a
            // lookup.
            aiController = GetComponent<DemonAIController>();
        }

        private void Update()
        {
            // Bleeding is the only per-frame work; all other state changes happen when damage
            // calls arrive.
            UpdateBleedingDamage();
        }

        /// <summary>
        /// Постановочный Z-скрип делают обе стороны: герой откатывается назад, а враг
        /// синхронно разворачивается лицом к атакующему.
        /// </summary>
        public void BeginPairedReaction(AttackDefinition attack, Transform attacker)
        {
            // Finishers and an enemy already stunned for execution are not turned, so only
            // ordinary attacks rotate the enemy here.
            if (attack == null || attack.FinisherAttack || isWaitingForExecution)
            {
                return;
            }

            FaceAttacker(attacker, instant: true);
        }

        /// <summary>
        /// Turns the enemy on the horizontal plane toward the attacker, either at once or by a
        /// Slerp step of 16 × deltaTime (about 0.27 of the remaining angle per frame at 60 fps).
        /// </summary>
        public void FaceAttacker(Transform attacker, bool instant)
        {
            if (attacker == null)
            {
                return;
            }

            var direction = Vector3.ProjectOnPlane(attacker.position - transform.position, Vector3.up);
            // Skips attackers within about 0.03 units horizontally, where the direction is too
            // short to build a rotation from.
            if (direction.sqrMagnitude <= 0.001f)
            {
                return;
            }

            var target = Quaternion.LookRotation(direction.normalized, Vector3.up);
            transform.rotation = instant
                ? target
                : Quaternion.Slerp(transform.rotation, target, 16f * Time.deltaTime);
        }

        /// <summary>
        /// Routes a melee hit: killing attacks go straight to death, and other hits take the
        /// stunned or the normal damage path.
        /// </summary>
        public void ReceiveAttack(AttackDefinition attack, Transform attacker)
        {
            if (isDead || attack == null)
            {
                return;
            }

            // These attacks kill at any health, whether or not the enemy was stunned or below the
            // threshold.
            if (attack.FinisherAttack || attack.DismemberOnHit)
            {
                DieByAttack(attack, attacker);
                return;
            }

            if (isWaitingForExecution)
            {
                ApplyDamageWhileWaitingForExecution(attack.Damage, attacker);
                return;
            }

            ApplyDamage(attack, attacker);
        }

        /// <summary>
        /// Applies splash damage; with canEnterExecutionState false there is no health floor, no
        /// hit reaction and no stunned state, so the hit can kill outright.
        /// </summary>
        public void ReceiveAreaDamage(float damage, Transform attacker, bool canEnterExecutionState = true)
        {
            if (isDead || damage <= 0f)
            {
                return;
            }

            if (isWaitingForExecution)
            {
                ApplyDamageWhileWaitingForExecution(damage, attacker);
                return;
            }

            // Example: 40 health, 30 damage, both flags on gives max(25, 10) = 25, which then
            // enters the execution-ready state.
            var minimumHealth = keepAliveForFinisher && canEnterExecutionState ? finisherHealthThreshold : 0f;
            currentHealth = Mathf.Max(minimumHealth, currentHealth - damage);
            SpawnHitBlood(attacker);
            SpawnBleeding(attacker, hitBleedingDuration);
            InterruptAiForIncomingDamage();

            // Reachable only when the floor is zero, meaning keepAliveForFinisher is off or
            // canEnterExecutionState is false.
            if (currentHealth <= 0f)
            {
                DieWithoutDismemberment(attacker, "смерть от удара по области");
                return;
            }

            // A hit reaction plays only when the hit does not lead into the stunned state, so the
            // stun animation is not followed by a hit trigger.
            if (!(keepAliveForFinisher && canEnterExecutionState && currentHealth <= finisherHealthThreshold)
                && canEnterExecutionState)
            {
                PlayPriorityHitReaction();
            }

            if (keepAliveForFinisher && canEnterExecutionState && currentHealth <= finisherHealthThreshold)
            {
                EnterExecutionReadyState(attacker);
            }
        }

        /// <summary>
        /// Lowers health by the attack's damage, with the finisher threshold as the floor only when
        /// the attack asks for clamping.
        /// </summary>
        private void ApplyDamage(AttackDefinition attack, Transform attacker)
        {
            var minimumHealth = keepAliveForFinisher && attack.ClampToFinisherThreshold ? finisherHealthThreshold : 0f;
            currentHealth = Mathf.Max(minimumHealth, currentHealth - attack.Damage);
            SpawnHitBlood(attacker);
            SpawnBleeding(attacker, hitBleedingDuration);
            InterruptAiForIncomingDamage();

            if (currentHealth <= 0f)
            {
                DieWithoutDismemberment(attacker, "смерть от обычного удара");
                return;
            }

            // Checked even for unclamped attacks: any hit that leaves health between zero and the
            // threshold stuns the enemy.
            var shouldEnterExecutionState = keepAliveForFinisher && currentHealth <= finisherHealthThreshold;
            if (!shouldEnterExecutionState)
            {
                // The attack's own trigger is tried first, then the alternating hit triggers.
                PlayPriorityHitReaction(attack.TargetAnimationTrigger);
            }

            if (shouldEnterExecutionState)
            {
                EnterExecutionReadyState(attacker);
            }
        }

        /// <summary>
        /// Damage in the stunned state has a floor of zero, so ordinary hits can finish the enemy;
        /// no hit reaction plays and the AI is not interrupted.
        /// </summary>
        private void ApplyDamageWhileWaitingForExecution(float damage, Transform attacker)
        {
            if (damage <= 0f)
            {
                return;
            }

            currentHealth = Mathf.Max(0f, currentHealth - damage);
            SpawnHitBlood(attacker);
            SpawnBleeding(attacker, hitBleedingDuration);

            if (currentHealth <= 0f)
            {
                DieWithoutDismemberment(attacker, "добит обычной атакой");
            }
        }

        /// <summary>
        /// Enters the stunned state at most once; the early return keeps repeated calls from
        /// restarting the animation or the bleed.
        /// </summary>
        private void EnterExecutionReadyState(Transform attacker)
        {
            if (isWaitingForExecution)
            {
                return;
            }

            isWaitingForExecution = true;
            // With a null attacker, as from bleeding, FaceAttacker returns without turning.
            FaceAttacker(attacker, instant: true);
            // Pending hit triggers are cleared so a hit reaction queued by the same frame's damage
            // cannot override the stun animation.
            ResetAnimatorTriggerIfExists(hit01Trigger);
            ResetAnimatorTriggerIfExists(hit02Trigger);
            PlayExecutionReadyAnimation();
            SpawnBleeding(attacker, executionBleedingDuration);
        }

        /// <summary>
        /// The attack kind selects the cut: vertical and right-to-left diagonal strikes split the
        /// body, and any other kind falls without dismemberment.
        /// </summary>
        private void DieByAttack(AttackDefinition attack, Transform attacker)
        {
            switch (attack.AttackKind)
            {
                case PlayerAttackKind.VerticalTopDown:
                    DieByVerticalSplit(attacker);
                    break;

                case PlayerAttackKind.DiagonalRightLeft:
                    DieByDiagonalRightLeftSplit(attacker);
                    break;

                default:
                    DieWithoutDismemberment(attacker, "смерть от постановочного удара");
                    break;
            }
        }

        /// <summary>
        /// The plane contains the world up axis and the attack direction, so the halves separate
        /// sideways from the attacker's view.
        /// </summary>
        private void DieByVerticalSplit(Transform attacker)
        {
            var cutCenter = GetDismemberCutCenter();
            var cutNormal = GetVerticalCutPlaneNormal(cutCenter, attacker);
            DieBySplit(attacker, cutCenter, cutNormal, Vector3.up, "добивание: вертикальный разруб");
        }

        /// <summary>
        /// Uses a tilted plane normal and an in-plane up axis so the cut runs diagonally across the
        /// body.
        /// </summary>
        private void DieByDiagonalRightLeftSplit(Transform attacker)
        {
            var cutCenter = GetDismemberCutCenter();
            var cutNormal = GetDiagonalRightLeftCutPlaneNormal(cutCenter, attacker);
            var cutUp = GetDiagonalRightLeftCutUp(cutNormal, attacker);
            DieBySplit(attacker, cutCenter, cutNormal, cutUp, "добивание: диагональный разруб");
        }

        /// <summary>
        /// Flags are set first so later calls see a dead enemy, and colliders are disabled before
        /// pieces spawn so the pieces do not collide with the old body.
        /// </summary>
        private void DieBySplit(Transform attacker, Vector3 center, Vector3 cutNormal, Vector3 cutUp, string killReason)
        {
            isDead = true;
            isWaitingForExecution = false;
            if (aiController != null)
            {
                aiController.enabled = false;
            }
            DisableTargetColliders();
            SpawnCutBlood(center, cutNormal, cutUp);

            // With defaults this is max(0.55, 2.4) = 2.4, used both for the split pieces and for
            // the ragdoll fallback.
            var fallImpulse = Mathf.Max(splitImpulse, deathFallImpulse);
            // Clamped to the range 0 to 0.025 even when the inspector value is negative or large.
            var safeSplitUpImpulse = Mathf.Min(Mathf.Max(0f, splitUpImpulse), MaximumSplitUpImpulse);
            var spawnedSplitPieces = false;
            if (verticalMeshSplitter != null && visualRoot != null)
            {
                spawnedSplitPieces = verticalMeshSplitter.TrySpawnSplit(
                    visualRoot,
                    transform,
                    center,
                    prototypeBodySize,
                    cutNormal,
                    cutUp,
                    attacker,
                    prototypeCutColor,
                    pieceLifetime,
                    fallImpulse,
                    safeSplitUpImpulse,
                    bloodBleedingPrefab,
                    bloodPuddlePrefab,
                    bloodScale,
                    bloodPuddleRadius,
                    splitPartBleedingDuration);
            }

            // Short-circuit: prototype pieces are only tried when the splitter produced nothing
            // and spawnPrototypePieces is on.
            spawnedSplitPieces = spawnedSplitPieces || (spawnPrototypePieces && SpawnFallbackSplitPieces(center, cutNormal, cutUp));

            // The original body is hidden only when the splitter produced pieces; otherwise it
            // falls as a ragdoll with no upward push, or as one rigidbody without a ragdoll, so a
            // kill never leaves an invisible corpse.
            if (spawnedSplitPieces)
            {
                HideOriginalVisual();
            }
            else
            {
                // No upward impulse here, unlike DieWithoutDismemberment, which passes
                // deathUpImpulse.
                if (!EnableRagdollDeath(attacker, fallImpulse, upImpulse: 0f))
                {
                    EnableSimpleDeathRigidbody(attacker);
                }

                SpawnBleeding(attacker, deathBleedingDuration);
            }

            // Both death paths register the kill the same way, differing only in the reason
            // string.
            KillCreditTracker.RegisterKill(KillCreditOwner.Галахад, gameObject, killReason);
        }

        /// <summary>
        /// Returns the horizontal normal of a vertical cut plane. Example: attacker at the origin
        /// and cut center at (0, 1, 2) give forward (0, 0, 1) and normal Cross(up, forward) = (1,
        /// 0, 0).
        /// </summary>
        private Vector3 GetVerticalCutPlaneNormal(Vector3 cutCenter, Transform attacker)
        {
            var forward = attacker != null
                ? Vector3.ProjectOnPlane(cutCenter - attacker.position, Vector3.up)
                : Vector3.ProjectOnPlane(transform.forward, Vector3.up);

            if (forward.sqrMagnitude <= 0.001f)
            {
                // Used when the attacker stands directly above or at the cut center, so no
                // horizontal direction exists.
                forward = transform.forward.sqrMagnitude > 0.001f ? transform.forward : Vector3.forward;
            }

            forward.Normalize();

            var cutNormal = Vector3.Cross(Vector3.up, forward);
            // Zero only when the fallback forward is itself vertical; the enemy's right axis is
            // used then.
            if (cutNormal.sqrMagnitude <= 0.001f)
            {
                cutNormal = transform.right.sqrMagnitude > 0.001f ? transform.right : Vector3.right;
            }

            return cutNormal.normalized;
        }

        /// <summary>
        /// Builds the horizontal normal as in the vertical cut, then tilts it upward. Example: (1,
        /// 0, 0) plus 0.86 up normalizes to about (0.758, 0.652, 0), a plane leaning about 41
        /// degrees from vertical.
        /// </summary>
        private Vector3 GetDiagonalRightLeftCutPlaneNormal(Vector3 cutCenter, Transform attacker)
        {
            var forward = attacker != null
                ? Vector3.ProjectOnPlane(cutCenter - attacker.position, Vector3.up)
                : Vector3.ProjectOnPlane(transform.forward, Vector3.up);

            if (forward.sqrMagnitude <= 0.001f)
            {
                forward = transform.forward.sqrMagnitude > 0.001f ? transform.forward : Vector3.forward;
            }

            forward.Normalize();

            var horizontalCutNormal = Vector3.Cross(Vector3.up, forward);
            if (horizontalCutNormal.sqrMagnitude <= 0.001f)
            {
                horizontalCutNormal = transform.right.sqrMagnitude > 0.001f ? transform.right : Vector3.right;
            }

            horizontalCutNormal.Normalize();

            var diagonalNormal = horizontalCutNormal + Vector3.up * 0.86f;
            // A unit horizontal vector plus a vertical component cannot cancel, so this guard
            // keeps the horizontal normal only as a fallback.
            if (diagonalNormal.sqrMagnitude <= 0.001f)
            {
                diagonalNormal = horizontalCutNormal;
            }

            return diagonalNormal.normalized;
        }

        /// <summary>
        /// Picks the in-plane up axis for the diagonal cut by leaning world up away from the
        /// horizontal normal and flattening it onto the cut plane. Example: horizontal (1, 0, 0)
        /// and cut normal (0.758, 0.652, 0) give about (-0.652, 0.758, 0).
        /// </summary>
        private Vector3 GetDiagonalRightLeftCutUp(Vector3 cutNormal, Transform attacker)
        {
            var forward = attacker != null
                ? Vector3.ProjectOnPlane(transform.position - attacker.position, Vector3.up)
                : Vector3.ProjectOnPlane(transform.forward, Vector3.up);

            if (forward.sqrMagnitude <= 0.001f)
            {
                forward = transform.forward.sqrMagnitude > 0.001f ? transform.forward : Vector3.forward;
            }

            forward.Normalize();

            var horizontalCutNormal = Vector3.Cross(Vector3.up, forward);
            if (horizontalCutNormal.sqrMagnitude <= 0.001f)
            {
                horizontalCutNormal = transform.right.sqrMagnitude > 0.001f ? transform.right : Vector3.right;
            }

            var up = Vector3.up - horizontalCutNormal.normalized * 0.62f;
            up = Vector3.ProjectOnPlane(up, cutNormal);

            if (up.sqrMagnitude <= 0.001f)
            {
                up = Vector3.ProjectOnPlane(Vector3.up, cutNormal);
            }

            return up.sqrMagnitude > 0.001f ? up.normalized : Vector3.up;
        }

        /// <summary>
        /// Keeps the horizontal center of the visual bounds and raises the point to
        /// splitCenterHeight01 of their height.
        /// </summary>
        private Vector3 GetDismemberCutCenter()
        {
            var bounds = GetVisualBounds();
            var center = bounds.center;
            center.y = Mathf.Lerp(bounds.min.y, bounds.max.y, splitCenterHeight01);
            return center;
        }

        /// <summary>
        /// Death without a split: ragdoll first, plain rigidbody second, then blood at the hit
        /// point, a bleed and a small puddle under the feet.
        /// </summary>
        private void DieWithoutDismemberment(Transform attacker, string killReason)
        {
            isDead = true;
            isWaitingForExecution = false;
            DisableTargetColliders();

            if (!EnableRagdollDeath(attacker, deathFallImpulse, deathUpImpulse))
            {
                EnableSimpleDeathRigidbody(attacker);
            }

            SpawnHitBlood(attacker);
            SpawnBleeding(attacker, deathBleedingDuration);
            // The puddle is 0.55 of the configured radius, about 0.5 with defaults, smaller than
            // the full-radius puddle under a split.
            BloodFxSpawner.SpawnBloodPuddle(bloodPuddlePrefab, transform.position, bloodPuddleRadius * 0.55f, pieceLifetime);

            KillCreditTracker.RegisterKill(KillCreditOwner.Галахад, gameObject, killReason);
        }

        /// <summary>
        /// Returns false when there is no ragdoll controller or the controller reports failure,
        /// which sends the caller to the plain rigidbody death.
        /// </summary>
        private bool EnableRagdollDeath(Transform attacker, float impulse, float upImpulse)
        {
            if (ragdollController == null)
            {
                // Fetched again in case Awake found nothing or the reference was cleared.
                ragdollController = GetComponent<DemonRagdollController>();
            }

            if (ragdollController == null)
            {
                return false;
            }

            var aiController = GetComponent<DemonAIController>();
            if (aiController != null)
            {
                aiController.enabled = false;
            }

            // The upward impulse is clamped to 0 to MaximumDeathUpImpulse before the ragdoll
            // receives it.
            return ragdollController.EnableRagdoll(attacker, impulse, Mathf.Min(Mathf.Max(0f, upImpulse), MaximumDeathUpImpulse));
        }

        /// <summary>
        /// Turns the whole enemy into one falling physics body: AI, CharacterController and
        /// Animator are switched off, a capsule and a Rigidbody are added, and an impulse pushes it
        /// away from the attacker.
        /// </summary>
        private void EnableSimpleDeathRigidbody(Transform attacker)
        {
            if (!useSimpleRigidbodyDeath)
            {
                return;
            }

            var aiController = GetComponent<DemonAIController>();
            if (aiController != null)
            {
                aiController.enabled = false;
            }

            var characterController = GetComponent<CharacterController>();
            if (characterController != null)
            {
                characterController.enabled = false;
            }

            if (animator != null)
            {
                animator.enabled = false;
            }

            // With default size the capsule is 1.75 high with radius clamp(0.75 × 0.28, 0.12,
            // 0.65) = 0.21.
            var capsule = gameObject.AddComponent<CapsuleCollider>();
            capsule.center = prototypeBodyCenter;
            capsule.height = Mathf.Max(0.45f, prototypeBodySize.y);
            capsule.radius = Mathf.Clamp(Mathf.Max(prototypeBodySize.x, prototypeBodySize.z) * 0.28f, 0.12f, 0.65f);

            var body = GetComponent<Rigidbody>();
            if (body == null)
            {
                body = gameObject.AddComponent<Rigidbody>();
            }

            // Horizontal direction away from the attacker, or backward from the enemy's own facing
            // when there is no attacker.
            var direction = attacker != null
                ? Vector3.ProjectOnPlane(transform.position - attacker.position, Vector3.up)
                : -transform.forward;

            if (direction.sqrMagnitude <= 0.001f)
            {
                direction = -transform.forward;
            }

            body.mass = deathBodyMass;
            body.constraints = RigidbodyConstraints.None;
            body.interpolation = RigidbodyInterpolation.Interpolate;
            body.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
            // With defaults the push is 2.4 away from the attacker plus min(0.28, 0.192) = 0.192
            // downward.
            body.AddForce(
                direction.normalized * deathFallImpulse + Vector3.down * Mathf.Min(0.28f, deathFallImpulse * 0.08f),
                ForceMode.Impulse);
            body.AddTorque(Random.insideUnitSphere * deathFallImpulse, ForceMode.Impulse);

            // Any upward part of the body's velocity is dropped, keeping only its horizontal
            // motion.
            if (body.linearVelocity.y > 0f)
            {
                var planarVelocity = body.linearVelocity;
                planarVelocity.y = 0f;
                body.linearVelocity = planarVelocity;
            }
        }

        /// <summary>
        /// A small burst, 0.45 of bloodScale (about 0.25 with defaults), at the point where the hit
        /// lands.
        /// </summary>
        private void SpawnHitBlood(Transform attacker)
        {
            var normal = GetBloodNormal(attacker);
            var impactPoint = GetBloodImpactPoint(attacker, normal);
            BloodFxSpawner.SpawnBloodBurst(bloodBurstPrefab, impactPoint, normal, bloodScale * 0.45f);
        }

        /// <summary>
        /// Skipped for a dead or stunned enemy; otherwise plays the given trigger or the
        /// alternating fallback.
        /// </summary>
        private void PlayPriorityHitReaction(string preferredTrigger = null)
        {
            if (isDead || isWaitingForExecution)
            {
                return;
            }

            SetAnimatorTrigger(preferredTrigger);
        }

        /// <summary>
        /// Cross-fades straight into the stun state when it exists, otherwise sets the trigger with
        /// hit fallback disabled so a missing trigger does not play a hit reaction instead.
        /// </summary>
        private void PlayExecutionReadyAnimation()
        {
            if (animator == null)
            {
                return;
            }

            if (TryCrossFadeState(executionInStateName, executionCrossFadeDuration))
            {
                return;
            }

            SetAnimatorTrigger(executionInTrigger, allowHitFallback: false);
        }

        /// <summary>
        /// Searches only layer 0, first by full path hash and then by short name hash, and returns
        /// whether a cross-fade was started.
        /// </summary>
        private bool TryCrossFadeState(string stateName, float transitionDuration)
        {
            if (animator == null || string.IsNullOrWhiteSpace(stateName))
            {
                return false;
            }

            var fullPathHash = Animator.StringToHash("Base Layer." + stateName);
            if (animator.HasState(0, fullPathHash))
            {
                animator.CrossFadeInFixedTime(fullPathHash, Mathf.Max(0f, transitionDuration));
                return true;
            }

            var shortHash = Animator.StringToHash(stateName);
            if (!animator.HasState(0, shortHash))
            {
                return false;
            }

            animator.CrossFadeInFixedTime(shortHash, Mathf.Max(0f, transitionDuration));
            return true;
        }

        /// <summary>
        /// Asks the AI to break off its current action on every damaged hit outside the stunned
        /// state.
        /// </summary>
        private void InterruptAiForIncomingDamage()
        {
            if (aiController == null)
            {
                aiController = GetComponent<DemonAIController>();
            }

            aiController?.InterruptForHit();
        }

        /// <summary>
        /// Builds an orthonormal frame from the cut normal and cut up, then places two half-width
        /// pieces a quarter body width to each side. With default size each half is 0.375 wide,
        /// centered 0.1875 from the cut.
        /// </summary>
        private bool SpawnFallbackSplitPieces(Vector3 center, Vector3 cutNormal, Vector3 cutUp)
        {
            var normal = cutNormal.sqrMagnitude > 0.001f ? cutNormal.normalized : transform.right;
            // The up axis is flattened onto the cut plane so the pieces stand along the cut rather
            // than across it.
            var up = cutUp.sqrMagnitude > 0.001f ? Vector3.ProjectOnPlane(cutUp, normal) : Vector3.zero;
            if (up.sqrMagnitude <= 0.001f)
            {
                up = Vector3.ProjectOnPlane(Vector3.up, normal);
            }
            if (up.sqrMagnitude <= 0.001f)
            {
                up = transform.up.sqrMagnitude > 0.001f ? transform.up : Vector3.up;
            }
            up.Normalize();

            // Cross(up, normal) completes the frame so LookRotation gets a forward axis that lies
            // in the cut plane.
            var forward = Vector3.Cross(up, normal);
            if (forward.sqrMagnitude <= 0.001f)
            {
                forward = transform.forward.sqrMagnitude > 0.001f ? transform.forward : Vector3.forward;
            }

            var rotation = Quaternion.LookRotation(forward.normalized, up);
            var pieceSize = new Vector3(prototypeBodySize.x * 0.5f, prototypeBodySize.y, prototypeBodySize.z);
            var lateralOffset = normal * prototypeBodySize.x * 0.25f;
            var leftSpawned = SpawnPiece("Половина_Левая", verticalLeftPiecePrefab, center - lateralOffset, pieceSize, -normal, rotation);
            var rightSpawned = SpawnPiece("Половина_Правая", verticalRightPiecePrefab, center + lateralOffset, pieceSize, normal, rotation);
            // Counts as a split only when both halves exist; otherwise the caller falls back to
            // the ragdoll death.
            return leftSpawned && rightSpawned;
        }

        /// <summary>
        /// Creates one piece from the prefab, or a scaled cube with the prototype body material,
        /// then gives it physics, an impulse, player collision exclusion and a bleeding trail.
        /// </summary>
        private bool SpawnPiece(string pieceName, GameObject prefab, Vector3 position, Vector3 size, Vector3 impulseDirection, Quaternion rotation)
        {
            var piece = prefab != null
                ? Instantiate(prefab, position, rotation)
                : GameObject.CreatePrimitive(PrimitiveType.Cube);

            if (piece == null)
            {
                return false;
            }

            piece.name = pieceName;
            // Set again after creation because a primitive cube is made at the origin.
            piece.transform.position = position;
            piece.transform.rotation = rotation;

            // Only the cube is scaled and recolored; a prefab keeps its own scale and materials.
            if (prefab == null)
            {
                piece.transform.localScale = size;

                var renderer = piece.GetComponent<Renderer>();
                if (renderer != null)
                {
                    renderer.sharedMaterial = CreatePrototypeBodyMaterial();
                }
            }

            var body = piece.GetComponent<Rigidbody>();
            if (body == null)
            {
                body = piece.AddComponent<Rigidbody>();
            }

            body.mass = 2f;
            body.linearDamping = 1.15f;
            body.angularDamping = 0.9f;
            body.interpolation = RigidbodyInterpolation.Interpolate;
            body.maxAngularVelocity = 12f;
            body.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;

            var direction = impulseDirection.sqrMagnitude > 0.001f ? impulseDirection.normalized : transform.right;
            // With defaults the push is 0.2475 along the direction plus max(0.12, 0.099) = 0.12
            // downward.
            body.AddForce(
                direction * splitImpulse * 0.45f + Vector3.down * Mathf.Max(0.12f, splitImpulse * 0.18f),
                ForceMode.Impulse);
            // Spins around the horizontal axis perpendicular to the push, slightly jittered; with
            // defaults the torque magnitude is 1.35 + 0.1375 = 1.4875.
            body.AddTorque(
                (Vector3.Cross(Vector3.up, direction) + Random.insideUnitSphere * 0.18f).normalized
                * (1.35f + splitImpulse * 0.25f),
                ForceMode.Impulse);

            var pieceColliders = piece.GetComponentsInChildren<Collider>();
            for (var i = 0; i < pieceColliders.Length; i++)
            {
                IgnorePlayerCollision(pieceColliders[i]);
            }

            // Reuses a trail already on a prefab, so it is not added twice.
            var trail = piece.GetComponent<DismemberedBodyPartBloodTrail>();
            if (trail == null)
            {
                trail = piece.AddComponent<DismemberedBodyPartBloodTrail>();
            }

            trail.Initialize(
                bloodBleedingPrefab,
                bloodPuddlePrefab,
                position,
                direction,
                splitPartBleedingDuration,
                bloodScale,
                bloodPuddleRadius * 0.5f,
                pieceLifetime);

            return true;
        }

        /// <summary>
        /// Disables every renderer under the visual root, including inactive ones, then stops the
        /// Animator; objects and colliders stay in place.
        /// </summary>
        private void HideOriginalVisual()
        {
            var renderers = (visualRoot != null ? visualRoot : gameObject).GetComponentsInChildren<Renderer>(true);
            for (var i = 0; i < renderers.Length; i++)
            {
                if (renderers[i] != null)
                {
                    renderers[i].enabled = false;
                }
            }

            if (animator != null)
            {
                animator.enabled = false;
            }
        }

        /// <summary>
        /// Looks up the first PlayerHealth in the scene on each call and turns off collisions
        /// between this piece collider and each of the player's colliders.
        /// </summary>
        private static void IgnorePlayerCollision(Collider pieceCollider)
        {
            if (pieceCollider == null)
            {
                return;
            }

            var player = FindFirstObjectByType<PlayerHealth>();
            if (player == null)
            {
                return;
            }

            var playerColliders = player.GetComponentsInChildren<Collider>();
            for (var i = 0; i < playerColliders.Length; i++)
            {
                if (playerColliders[i] != null)
                {
                    Physics.IgnoreCollision(pieceCollider, playerColliders[i], true);
                }
            }
        }

        /// <summary>
        /// Three bursts along the cut's up axis, at +0.45 and −0.35 of body height from the center
        /// (0.7875 and −0.6125 with defaults), the lowest one smaller, plus a full-size puddle at
        /// the enemy's feet.
        /// </summary>
        private void SpawnCutBlood(Vector3 center, Vector3 cutNormal, Vector3 cutUp)
        {
            var up = cutUp.sqrMagnitude > 0.001f ? cutUp.normalized : Vector3.up;
            var top = center + up * prototypeBodySize.y * 0.45f;
            var middle = center;
            var bottom = center - up * prototypeBodySize.y * 0.35f;

            BloodFxSpawner.SpawnBloodBurst(bloodBurstPrefab, top, cutNormal, bloodScale);
            BloodFxSpawner.SpawnBloodBurst(bloodBurstPrefab, middle, cutNormal, bloodScale);
            BloodFxSpawner.SpawnBloodBurst(bloodBurstPrefab, bottom, cutNormal, bloodScale * 0.8f);
            BloodFxSpawner.SpawnBloodPuddle(bloodPuddlePrefab, transform.position, bloodPuddleRadius, pieceLifetime);
        }

        /// <summary>
        /// Each call spawns a new bleeding effect; the damage timer only grows, so a short bleed
        /// never shortens a longer one still running.
        /// </summary>
        private void SpawnBleeding(Transform attacker, float duration)
        {
            if (!enableBleeding)
            {
                return;
            }

            var normal = GetBloodNormal(attacker);
            var bleedingPosition = GetBloodImpactPoint(attacker, normal);
            // The effect is parented to a body part so it follows the moving or falling body.
            var bleedingParent = ResolveBleedingParent(bleedingPosition);
            bleedingTimer = Mathf.Max(bleedingTimer, duration);
            BloodFxSpawner.SpawnBloodBleeding(bloodBleedingPrefab, bleedingParent, bleedingPosition, normal, bloodScale, duration);
        }

        /// <summary>
        /// Chooses the bleed parent: the nearest non-trigger collider under the visual root, then
        /// the nearest under the whole enemy, then the enemy root when dead or when the visual is
        /// inactive, else the visual root.
        /// </summary>
        private Transform ResolveBleedingParent(Vector3 position)
        {
            var visualTransform = visualRoot != null ? visualRoot.transform : transform;
            var closestVisualCollider = FindClosestColliderTransform(visualTransform, position);
            if (closestVisualCollider != null)
            {
                return closestVisualCollider;
            }

            // The second search matters only when visualRoot is a separate child; by default both
            // roots are the same object.
            if (visualTransform != transform)
            {
                var closestRootCollider = FindClosestColliderTransform(transform, position);
                if (closestRootCollider != null)
                {
                    return closestRootCollider;
                }
            }

            if (isDead || visualRoot == null || !visualRoot.activeInHierarchy)
            {
                return transform;
            }

            return visualRoot.transform;
        }

        /// <summary>
        /// Compares squared distances from each collider's closest point; ties keep the earlier
        /// collider, and a point inside a collider counts as distance zero.
        /// </summary>
        private static Transform FindClosestColliderTransform(Transform root, Vector3 position)
        {
            if (root == null)
            {
                return null;
            }

            var colliders = root.GetComponentsInChildren<Collider>(true);
            var bestDistance = float.PositiveInfinity;
            Transform best = null;

            for (var i = 0; i < colliders.Length; i++)
            {
                var targetCollider = colliders[i];
                if (targetCollider == null || targetCollider.isTrigger)
                {
                    continue;
                }

                var closestPoint = targetCollider.ClosestPoint(position);
                var distance = (closestPoint - position).sqrMagnitude;
                if (best != null && distance >= bestDistance)
                {
                    continue;
                }

                bestDistance = distance;
                best = targetCollider.transform;
            }

            return best;
        }

        /// <summary>
        /// Per-frame bleeding drain. The floor is zero only when bleedingCanKill is on; otherwise
        /// the floor rule below keeps the enemy alive.
        /// </summary>
        private void UpdateBleedingDamage()
        {
            if (isDead || !enableBleeding || bleedingTimer <= 0f || bleedingDamagePerSecond <= 0f)
            {
                return;
            }

            // Counted down before damage is applied, so the last partial frame still deals damage.
            bleedingTimer = Mathf.Max(0f, bleedingTimer - Time.deltaTime);
            var minimumHealth = 0f;
            if (!bleedingCanKill)
            {
                // Without bleedingCanKill, bleeding never reaches zero: it stops at 1 while
                // waiting for execution, and otherwise at the finisher threshold (or 1 when
                // keepAliveForFinisher is off), or where health already is when lower, so it never
                // heals. With defaults, 2 HP per second from 100 over 4.5 s leaves 91.
                minimumHealth = Mathf.Min(currentHealth, isWaitingForExecution
                    ? 1f
                    : (keepAliveForFinisher ? finisherHealthThreshold : 1f));
            }

            currentHealth = Mathf.Max(minimumHealth, currentHealth - bleedingDamagePerSecond * Time.deltaTime);

            // Only reachable when bleedingCanKill is on, since every other floor stays above zero.
            if (currentHealth <= 0f)
            {
                DieWithoutDismemberment(null, "смерть от кровотечения");
                return;
            }

            // Bleeding alone can stun the enemy; with no attacker, it is not turned to face
            // anyone.
            if (!isWaitingForExecution && keepAliveForFinisher && currentHealth <= finisherHealthThreshold)
            {
                EnterExecutionReadyState(null);
            }
        }

        /// <summary>
        /// Horizontal direction from the attacker toward the enemy, used to orient the bursts and
        /// bleeds; it falls back to the enemy's forward axis.
        /// </summary>
        private Vector3 GetBloodNormal(Transform attacker)
        {
            var normal = attacker != null
                ? Vector3.ProjectOnPlane(transform.position - attacker.position, Vector3.up)
                : transform.forward;

            return normal.sqrMagnitude > 0.001f ? normal.normalized : transform.forward;
        }

        /// <summary>
        /// Casts a ray from above the attacker toward TargetPosition, 0.85 beyond it, and accepts
        /// the hit only on this enemy's own hierarchy. The origin height is max(0.35, 1.75 × 0.55)
        /// = 0.9625 with defaults.
        /// </summary>
        private Vector3 GetBloodImpactPoint(Transform attacker, Vector3 normal)
        {
            if (attacker != null)
            {
                var rayOrigin = attacker.position + Vector3.up * Mathf.Max(0.35f, prototypeBodySize.y * bleedingHeight01);
                var rayDirection = TargetPosition - rayOrigin;

                if (rayDirection.sqrMagnitude > 0.001f
                    && Physics.Raycast(rayOrigin, rayDirection.normalized, out var hit, rayDirection.magnitude + 0.85f, ~0, QueryTriggerInteraction.Ignore)
                    && hit.transform.IsChildOf(transform))
                {
                    return hit.point + normal * bleedingSurfaceOffset;
                }
            }

            // Fallback point: bleeding height on the bounds, pulled back against the normal by the
            // larger horizontal extent plus the offset, then clamped onto the bounds box.
            var bounds = GetVisualBounds();
            var fallbackPoint = bounds.center;
            fallbackPoint.y = Mathf.Lerp(bounds.min.y, bounds.max.y, bleedingHeight01);
            var fallbackRadius = Mathf.Max(bounds.extents.x, bounds.extents.z, 0.12f);
            var fallbackSurfacePoint = bounds.ClosestPoint(fallbackPoint - normal * (fallbackRadius + bleedingSurfaceOffset));
            return fallbackSurfacePoint + normal * bleedingSurfaceOffset;
        }

        /// <summary>
        /// Combines the bounds of every renderer under the visual root, including inactive ones;
        /// with no renderer it returns a box of prototypeBodySize around TargetPosition.
        /// </summary>
        private Bounds GetVisualBounds()
        {
            var renderers = (visualRoot != null ? visualRoot : gameObject).GetComponentsInChildren<Renderer>(true);
            if (renderers.Length == 0)
            {
                return new Bounds(TargetPosition, prototypeBodySize);
            }

            var bounds = renderers[0].bounds;
            for (var i = 1; i < renderers.Length; i++)
            {
                bounds.Encapsulate(renderers[i].bounds);
            }

            return bounds;
        }

        /// <summary>
        /// Null entries in the list are skipped rather than stopping the loop.
        /// </summary>
        private void DisableTargetColliders()
        {
            if (collidersToDisableOnDeath == null)
            {
                return;
            }

            for (var i = 0; i < collidersToDisableOnDeath.Length; i++)
            {
                if (collidersToDisableOnDeath[i] != null)
                {
                    collidersToDisableOnDeath[i].enabled = false;
                }
            }
        }

        /// <summary>
        /// Default overload used by hit reactions, which always permits the Hit_01 or Hit_02
        /// fallback.
        /// </summary>
        private void SetAnimatorTrigger(string triggerName)
        {
            SetAnimatorTrigger(triggerName, allowHitFallback: true);
        }

        /// <summary>
        /// Resolves the name against the Animator's parameters and does nothing when neither the
        /// name nor a fallback resolves.
        /// </summary>
        private void SetAnimatorTrigger(string triggerName, bool allowHitFallback)
        {
            if (animator == null)
            {
                return;
            }

            var resolvedTrigger = ResolveAnimatorTrigger(triggerName, allowHitFallback);
            if (string.IsNullOrWhiteSpace(resolvedTrigger))
            {
                return;
            }

            // Resetting first clears any earlier pending set before the trigger is raised again.
            animator.ResetTrigger(resolvedTrigger);
            animator.SetTrigger(resolvedTrigger);
        }

        /// <summary>
        /// Clears a trigger only when the Animator actually has a parameter of that name.
        /// </summary>
        private void ResetAnimatorTriggerIfExists(string triggerName)
        {
            if (animator == null || string.IsNullOrWhiteSpace(triggerName) || !HasAnimatorParameter(triggerName))
            {
                return;
            }

            animator.ResetTrigger(triggerName);
        }

        /// <summary>
        /// Returns the requested trigger when it exists; otherwise the next alternating hit
        /// trigger, or null when fallback is not allowed.
        /// </summary>
        private string ResolveAnimatorTrigger(string triggerName, bool allowHitFallback)
        {
            if (!string.IsNullOrWhiteSpace(triggerName) && HasAnimatorParameter(triggerName))
            {
                return triggerName;
            }

            return allowHitFallback && useGenericHitTriggerFallback
                ? GetNextHitTrigger()
                : null;
        }

        /// <summary>
        /// Returns whichever hit trigger exists, or alternates between them when both do: Hit_01,
        /// then Hit_02, then Hit_01.
        /// </summary>
        private string GetNextHitTrigger()
        {
            var firstTrigger = !string.IsNullOrWhiteSpace(hit01Trigger) && HasAnimatorParameter(hit01Trigger)
                ? hit01Trigger
                : null;
            var secondTrigger = !string.IsNullOrWhiteSpace(hit02Trigger) && HasAnimatorParameter(hit02Trigger)
                ? hit02Trigger
                : null;

            if (firstTrigger == null)
            {
                return secondTrigger;
            }

            if (secondTrigger == null)
            {
                return firstTrigger;
            }

            var trigger = nextHitReactionIndex % 2 == 0 ? firstTrigger : secondTrigger;
            nextHitReactionIndex++;
            return trigger;
        }

        /// <summary>
        /// Matches by name only, regardless of parameter type; callers check that the Animator is
        /// not null first.
        /// </summary>
        private bool HasAnimatorParameter(string parameterName)
        {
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

        /// <summary>
        /// Uses the URP Lit shader when it can be found and Standard otherwise, colored with
        /// prototypeCutColor.
        /// </summary>
        private Material CreatePrototypeCutMaterial()
        {
            var shader = Shader.Find("Universal Render Pipeline/Lit");
            if (shader == null)
            {
                shader = Shader.Find("Standard");
            }

            var material = new Material(shader);
            material.name = "M_Prototype_Cut_DarkRed";
            material.color = prototypeCutColor;
            return material;
        }

        /// <summary>
        /// Brightens the cut color with per-channel floors; the default gives about (0.396, 0.055,
        /// 0.04).
        /// </summary>
        private Material CreatePrototypeBodyMaterial()
        {
            var shader = Shader.Find("Universal Render Pipeline/Lit");
            if (shader == null)
            {
                shader = Shader.Find("Standard");
            }

            var bodyColor = new Color(
                Mathf.Max(0.28f, prototypeCutColor.r * 1.8f),
                Mathf.Max(0.055f, prototypeCutColor.g * 2.6f),
                Mathf.Max(0.04f, prototypeCutColor.b * 2.8f),
                1f);

            var material = new Material(shader);
            material.name = "M_Prototype_Dismembered_Body";
            material.color = bodyColor;

            // URP Lit reads its color from _BaseColor, so it is set alongside material.color.
            if (material.HasProperty("_BaseColor"))
            {
                material.SetColor("_BaseColor", bodyColor);
            }

            if (material.HasProperty("_EmissionColor"))
            {
                // A faint glow at 0.18 of the body color, set only on shaders with an emission
                // property.
                material.SetColor("_EmissionColor", bodyColor * 0.18f);
            }

            return material;
        }
    }
}
