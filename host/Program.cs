using System;

namespace Host
{
    /// <summary>
    /// The start: dotnet run --project host -- [offline|guest] [first-run] [loopback|matchmaking] [frames N] [data DIR] [port N]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            HostOptions options = HostOptions.Parse(args);
            using (var host = new GameHost(options))
            {
                host.Run();
                GameHost.Print($"stopped after {host.Frame} frames; scenes loaded: {string.Join(", ", host.LoadedScenes)}");
                return host.LoadedScenes.Count > 0 ? 0 : 1;
            }
        }
    }
}
