/*
 * Leaves a line of blood puddles behind a severed piece while it bleeds. Initialize is called once
 * when the piece is spawned: it stores the puddle settings, attaches a bleeding effect to the
 * piece and drops the first puddle. Update then drops another puddle each time the piece has moved
 * puddleSpacing from the last one, until the bleeding time runs out.
 */
using HolyBlade.Combat;
using UnityEngine;

namespace HolyBlade.Enemies
{
    /// <summary>
    /// Кровотечение отрубленной части тела: пока кровь течёт, кусок оставляет за собой лужи.
    /// </summary>
    public sealed class DismemberedBodyPartBloodTrail : MonoBehaviour
    {
        [Header("След крови")]
        [SerializeField]
        [Min(0.05f)]
        [Tooltip("Через какое расстояние от прошлой лужи кусок оставляет новую.")]
        private float puddleSpacing = 0.45f;

        private ParticleSystem puddlePrefab;
        private float puddleRadius;
        private float puddleLifetime;
        private float bleedingTimer;
        private Vector3 lastPuddlePosition;

        public void Initialize(
            ParticleSystem bleedingPrefab,
            ParticleSystem puddlePrefab,
            Vector3 position,
            Vector3 direction,
            float bleedingDuration,
            float bloodScale,
            float puddleRadius,
            float puddleLifetime)
        {
            this.puddlePrefab = puddlePrefab;
            this.puddleRadius = puddleRadius;
            this.puddleLifetime = puddleLifetime;
            bleedingTimer = bleedingDuration;

            // The bleed is parented to the piece, so it travels with it.
            BloodFxSpawner.SpawnBloodBleeding(bleedingPrefab, transform, position, direction, bloodScale, bleedingDuration);
            SpawnPuddle();
        }

        private void Update()
        {
            // Before Initialize the timer is zero, so the component does nothing until it has its
            // settings.
            if (bleedingTimer <= 0f)
            {
                return;
            }

            bleedingTimer -= Time.deltaTime;
            // Comparing squared distances avoids a square root: a spacing of 0.45 compares against
            // 0.2025.
            if ((transform.position - lastPuddlePosition).sqrMagnitude >= puddleSpacing * puddleSpacing)
            {
                SpawnPuddle();
            }
        }

        private void SpawnPuddle()
        {
            lastPuddlePosition = transform.position;
            BloodFxSpawner.SpawnBloodPuddle(puddlePrefab, lastPuddlePosition, puddleRadius, puddleLifetime);
        }
    }
}
