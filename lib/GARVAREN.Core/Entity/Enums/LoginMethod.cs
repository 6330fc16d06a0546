namespace GARVAREN.Entity.Enums
{
    /// <summary>
    /// How the user signed in, as the server sends it in the login reply's body.Method.
    /// </summary>
    public enum LoginMethod
    {
        email,
        username_password
    }
}
