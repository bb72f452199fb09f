using UnityEngine;

namespace HolyBlade.Player
{
    /// <summary>
    /// Galahad's health: full on start, lowered by the demons' attacks, healed by the elixir.
    /// </summary>
    public sealed class PlayerHealth : MonoBehaviour
    {
        [Header("Здоровье")]
        [SerializeField]
        [Min(1f)]
        [Tooltip("Максимальное здоровье Галахада.")]
        private float maxHealth = 100f;

        private float currentHealth;

        /// <summary>
        /// Returns 0 instead of dividing when maxHealth is not positive.
        /// </summary>
        public float Normalized => maxHealth <= 0f ? 0f : Mathf.Clamp01(currentHealth / maxHealth);

        private void Awake()
        {
            currentHealth = maxHealth;
        }

        public void HealFull()
        {
            currentHealth = maxHealth;
        }

        public void TakeDamage(float damage)
        {
            currentHealth = Mathf.Max(0f, currentHealth - damage);
        }
    }
}
