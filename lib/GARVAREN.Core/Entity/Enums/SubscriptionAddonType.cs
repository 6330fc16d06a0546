/*
 * Subscription add-on kinds; DedicatedIP is the only one defined.
 */
namespace GARVAREN.Entity.Enums
{
    public enum SubscriptionAddonType
    {
        DedicatedIP
    }
}
