namespace GARVAREN.Entity.Enums
{
    /// <summary>
    /// The user's rating of the current session.
    /// </summary>
    public enum RatedType
    {
        None,
        ThumbsUp,
        ThumbsDown
    }
}
