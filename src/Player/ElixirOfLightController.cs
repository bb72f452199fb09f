/*
 * Lets the player press Q to fully restore health and stamina, then blocks reuse for a cooldown.
 * Each frame, Update counts the timer down. On a fresh Q press while the timer is at or below
 * zero, it calls UseElixir, which restores whichever vitals are enabled and present and then
 * restarts the timer. The read-only properties expose the timer so a HUD can show readiness and
 * the time left.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace HolyBlade.Player
{
    public sealed class ElixirOfLightController : MonoBehaviour
    {
        [Header("Ссылки")]
        [SerializeField]
        [Tooltip("Здоровье Галахада.")]
        private PlayerHealth health;

        [SerializeField]
        [Tooltip("Выносливость Галахада.")]
        private PlayerStamina stamina;

        [Header("Эликсир света")]
        [SerializeField]
        [Min(0f)]
        [Tooltip("Кулдаун эликсира в секундах.")]
        private float cooldown = 15f;

        [SerializeField]
        [Tooltip("Эликсир полностью лечит здоровье.")]
        private bool restoreHealthFull = true;

        [SerializeField]
        [Tooltip("Эликсир полностью восстанавливает выносливость.")]
        private bool restoreStaminaFull = true;

        /// <summary>
        /// Seconds left before the next use. It starts at zero, so the elixir is ready at once, and
        /// it can end slightly below zero after counting down.
        /// </summary>
        private float cooldownTimer;

        /// <summary>
        /// Fraction of the cooldown still left: 1 right after use and 0 when ready. For example, a
        /// 15-second cooldown with 6 seconds left gives 0.4. A cooldown of zero or less reports 0
        /// instead of dividing by it.
        /// </summary>
        public float CooldownNormalized => cooldown <= 0f ? 0f : Mathf.Clamp01(cooldownTimer / cooldown);

        public float CooldownRemaining => Mathf.Max(0f, cooldownTimer);

        public float CooldownDuration => cooldown;

        public bool IsReady => cooldownTimer <= 0f;

        private void Awake()
        {
            // Inspector references win; only empty ones fall back to components on the same
            // GameObject.
            if (health == null)
            {
                health = GetComponent<PlayerHealth>();
            }

            if (stamina == null)
            {
                stamina = GetComponent<PlayerStamina>();
            }
        }

        private void Update()
        {
            if (cooldownTimer > 0f)
            {
                cooldownTimer -= Time.deltaTime;
            }

            Keyboard keyboard = Keyboard.current;
            // Keyboard.current is null when no keyboard is present. wasPressedThisFrame is true
            // only on the frame Q goes down, so holding the key does not trigger it again after
            // the cooldown ends.
            if (keyboard == null || !keyboard.qKey.wasPressedThisFrame || !IsReady)
            {
                return;
            }

            UseElixir();
        }

        private void UseElixir()
        {
            if (restoreHealthFull && health != null)
            {
                health.HealFull();
            }

            if (restoreStaminaFull && stamina != null)
            {
                stamina.RestoreFull();
            }

            // The timer restarts even if nothing was restored, for example when both flags are off
            // or both references are missing.
            cooldownTimer = cooldown;
            Debug.Log("Эликсир света использован. Позже подключим усиление иллюзии и UI-кулдаун.");
        }
    }
}
