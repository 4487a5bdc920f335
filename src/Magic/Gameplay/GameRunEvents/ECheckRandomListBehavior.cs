namespace Magic.Gameplay.GameRunEvents
{
    // How the elements of a random list are checked against a filter
    public enum ECheckRandomListBehavior
    {
        ALL,
        ONE_OF,
        NONE_OF,
        SUPERIOR_EQUALS,
        INFERIOR_EQUALS
    }
}
