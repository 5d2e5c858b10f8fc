namespace Source.Game.InputDevices
{
    /// <summary>
    /// Indices of the in-game menu's tab buttons, whose order is fixed (see NavigationBar); the
    /// navbar signal carries them as ints.
    /// </summary>
    public static class PhoneMenuButtonType
    {
        public const int Settings = 2;
    }
}
