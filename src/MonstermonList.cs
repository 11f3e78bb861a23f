// The Monstermon that a death can unlock; the value is the index into SaveData.monstermon.
public enum MonstermonList
{
    /// <summary>
    /// Order matters: the saved data is indexed by position, so inserting or reordering members
    /// shifts every index after that point.
    /// </summary>
    cockatester,
    gatonay,
    snuffalupagus,
    fox,
    goodog,
    baecat,
    ratata,
    snowrabbitguy,
    tazmemez,
    nauseat
}
