using UnityEngine;

namespace HolyBlade.Player
{
    /// <summary>
    /// Galahad's stamina: spent by sword attacks, regained over time, restored by the elixir.
    /// </summary>
    public sealed class PlayerStamina : MonoBehaviour
    {
        [Header("Выносливость")]
        [SerializeField]
        [Min(1f)]
        [Tooltip("Максимальная выносливость Галахада.")]
        private float maxStamina = 100f;

        [SerializeField]
        [Min(0f)]
        [Tooltip("Сколько выносливости восстанавливается за секунду.")]
        private float regenPerSecond = 16f;

        private float currentStamina;

        /// <summary>
        /// Returns 0 instead of dividing when maxStamina is not positive.
        /// </summary>
        public float Normalized => maxStamina <= 0f ? 0f : Mathf.Clamp01(currentStamina / maxStamina);

        private void Awake()
        {
            currentStamina = maxStamina;
        }

        private void Update()
        {
            currentStamina = Mathf.Min(maxStamina, currentStamina + regenPerSecond * Time.deltaTime);
        }

        public void RestoreFull()
        {
            currentStamina = maxStamina;
        }

        /// <summary>
        /// Spends nothing when there is not enough, so a refused attack costs no stamina.
        /// </summary>
        public bool TrySpend(float amount)
        {
            if (currentStamina < amount)
            {
                return false;
            }

            currentStamina -= amount;
            return true;
        }
    }
}
