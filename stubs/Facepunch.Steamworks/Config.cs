// Stand-in for the old Facepunch.Steamworks client API (no Steam client runs here): holds the platform it was configured for.
namespace Facepunch.Steamworks
{
    public static class Config
    {
        public static string Platform { get; private set; }

        public static void ForUnity(string platform)
        {
            Platform = platform;
        }
    }
}
