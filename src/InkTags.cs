namespace PELTAVAN
{
    /// <summary>
    /// Characters and items as the ink scripts name them, in tags, variables and knots.
    /// </summary>
    public enum InkTags
    {
        None,

        // Characters
        Villain,
        Prisoner,
        LackeyOne,
        LackeyTwo,
        LackeyThree,
        SecondPlayer,
        CutHero,
        WashingMachine,

        // Items
        EnergyDrink,
        SoiledShirt,
        Coin,
        Keycard,
        Lockpick
    }
}
