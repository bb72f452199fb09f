namespace HolyBlade.Combat
{
    /// <summary>
    /// Кому засчитывается убийство.
    /// </summary>
    public enum KillCreditOwner
    {
        Галахад
    }
}
