/*
 * Enum with one action, UpgradeNow, and no other values.
 */
namespace GARVAREN.Entity.Enums
{
    public enum NonTroubleshootAction
    {
        UpgradeNow
    }
}
