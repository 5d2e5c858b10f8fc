using System;

namespace Source.Core.Users
{
    /// <summary>
    /// What a user may be asked to do; CanPerform is handed a combination of them.
    /// </summary>
    [Flags]
    public enum UserActions
    {
        None = 0
    }
}
