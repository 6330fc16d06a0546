namespace GARVAREN.Entity.Enums
{
    /// <summary>
    /// Where the purchase popup was opened from.
    /// </summary>
    public enum PurchasePopupVia
    {
        connect
    }
}
