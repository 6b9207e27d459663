namespace PELTAVAN
{
    /// <summary>
    /// Rewired action ids. 3 is the pause button that UISystem reads.
    /// </summary>
    public enum InputActions
    {
        MoveX = 0,
        MoveY = 1,
        Interact = 2,
        DialogContinue = 4
    }
}
