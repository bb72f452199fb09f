/*
 * Keeps the current target while it is alive and within targetRange of its target point. Only when
 * that fails does it scan every TargetableEnemy in the scene for the nearest living one in range.
 */
using HolyBlade.Enemies;
using UnityEngine;

namespace HolyBlade.Player
{
    /// <summary>
    /// Keeps the current target while it lives and stays in range; otherwise picks the nearest
    /// living enemy in range each frame.
    /// </summary>
    public sealed class PlayerTargetingController : MonoBehaviour
    {
        [Header("Захват цели")]
        [SerializeField]
        [Min(0f)]
        [Tooltip("Максимальная дистанция до точки цели для автозахвата.")]
        private float targetRange = 9f;

        private TargetableEnemy currentTarget;

        public TargetableEnemy CurrentTarget => currentTarget;

        private void Update()
        {
            if (currentTarget != null && currentTarget.IsAlive && IsInRange(currentTarget))
            {
                return;
            }

            currentTarget = null;
            float bestDistance = float.PositiveInfinity;
            TargetableEnemy[] enemies = FindObjectsByType<TargetableEnemy>(FindObjectsSortMode.None);
            foreach (TargetableEnemy enemy in enemies)
            {
                float distance = Vector3.Distance(transform.position, enemy.TargetPosition);
                // The strict < keeps the first enemy found when distances are equal, and with none
                // in range the target stays null. Distances are measured in 3D, so height
                // difference counts toward the range.
                if (enemy.IsAlive && distance <= targetRange && distance < bestDistance)
                {
                    bestDistance = distance;
                    currentTarget = enemy;
                }
            }
        }

        private bool IsInRange(TargetableEnemy enemy)
        {
            return Vector3.Distance(transform.position, enemy.TargetPosition) <= targetRange;
        }
    }
}
