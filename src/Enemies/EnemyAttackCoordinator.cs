/*
 * Limits how many enemies attack at once, keyed by instance ID, and spaces new reservations by a
 * random global pause. A caller reserves before attacking and releases afterwards; a holder asking
 * again just gets true.
 */
using System.Collections.Generic;
using UnityEngine;

namespace HolyBlade.Enemies
{
    internal static class EnemyAttackCoordinator
    {
        private static readonly HashSet<int> ActiveAttackers = new HashSet<int>();
        private static float nextGlobalAttackTime;

        public static bool TryReserve(Object attacker, int maxSimultaneousAttackers, float minGlobalPause, float maxGlobalPause)
        {
            if (attacker == null)
                return false;

            int id = attacker.GetInstanceID();
            if (ActiveAttackers.Contains(id))
                return true;

            // A limit below 1 is raised to 1.
            int limit = Mathf.Max(1, maxSimultaneousAttackers);
            if (ActiveAttackers.Count >= limit || Time.time < nextGlobalAttackTime)
                return false;

            ActiveAttackers.Add(id);
            // If the maximum pause is below the minimum, the minimum is used as the upper bound.
            nextGlobalAttackTime = Time.time + Random.Range(Mathf.Max(0f, minGlobalPause), Mathf.Max(minGlobalPause, maxGlobalPause));
            return true;
        }

        public static void Release(Object attacker)
        {
            if (attacker == null)
                return;

            ActiveAttackers.Remove(attacker.GetInstanceID());
        }
    }
}
