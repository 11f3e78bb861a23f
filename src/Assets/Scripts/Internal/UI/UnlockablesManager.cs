public static class UnlockablesManager
{
    // Index of each unlock in SaveData.unlocks, as EnvironmentManager.SetUnlockedItem gives them.
    public enum UNLOCKS
    {
        PLAYBOOK,
        VENTMAP,
        MOP,
        GATORNUGGET,
        WHITEFLOWER,
        SUPERCURE,
        DECODER,
        CARREMOTE,
        LINDA
    }
}
