// Sorting orders that scripts give back to a SortingGroup after a scene changed it.
public static class SortingGroupID
{
    public const int Player = 0;
    public const int BoobooEtc = 0;
}
