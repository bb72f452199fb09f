namespace HolyBlade.Combat
{
    /// <summary>
    /// Which staged sword attack the player performs; the finisher kinds choose how the target is
    /// split.
    /// </summary>
    public enum PlayerAttackKind
    {
        Normal,
        VerticalTopDown,
        DiagonalRightLeft
    }
}
