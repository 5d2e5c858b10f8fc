namespace Source.Core.Users
{
    /// <summary>
    /// The permissions a user holds; a user without them can perform nothing.
    /// </summary>
    public interface IUserPermissions
    {
    }
}
