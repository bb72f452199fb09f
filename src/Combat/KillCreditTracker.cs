using System.Collections.Generic;
using UnityEngine;

namespace HolyBlade.Combat
{
    /// <summary>
    /// Считает убийства каждого владельца и пишет по строке в лог на каждое убийство.
    /// </summary>
    public static class KillCreditTracker
    {
        private static readonly Dictionary<KillCreditOwner, int> KillCounts = new Dictionary<KillCreditOwner, int>();

        public static void RegisterKill(KillCreditOwner owner, GameObject victim, string reason)
        {
            KillCounts.TryGetValue(owner, out var count);
            count++;
            KillCounts[owner] = count;
            Debug.Log($"Убийство засчитано: {owner}, всего {count}. Жертва: {victim.name}, причина: {reason}.");
        }
    }
}
