namespace GARVAREN.Entity.Enums
{
    public enum NonTroubleshootAction
    {
        none,
        UpgradeNow
    }
}
