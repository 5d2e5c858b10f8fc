using System;

namespace Host
{
    /// <summary>
    /// What a run of the host does, from its arguments: offline, guest (presses the boot view's
    /// guest button) or first-run (a fresh device, so a new player who gets the tutorial); then
    /// optionally a loopback match or matchmaking's match from the menus, for at most a number of frames.
    /// </summary>
    public sealed class HostOptions
    {
        public bool Offline { get; set; }
        public bool Guest { get; set; } = true;
        public bool FirstRun { get; set; }
        public bool Loopback { get; set; }
        public bool Matchmaking { get; set; }
        public int MaxFrames { get; set; } = 3600;
        public string DataFolder { get; set; }
        public int? Port { get; set; }

        public static HostOptions Parse(string[] args)
        {
            var options = new HostOptions();
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i].TrimStart('-'))
                {
                    case "offline":
                        options.Offline = true;
                        options.Guest = false;
                        break;
                    case "guest":
                        options.Guest = true;
                        break;
                    case "first-run":
                        options.FirstRun = true;
                        break;
                    case "loopback":
                        options.Loopback = true;
                        break;
                    case "matchmaking":
                        options.Matchmaking = true;
                        break;
                    case "frames":
                        options.MaxFrames = int.Parse(args[++i]);
                        break;
                    case "data":
                        options.DataFolder = args[++i];
                        break;
                    case "port":
                        options.Port = int.Parse(args[++i]);
                        break;
                    default:
                        throw new ArgumentException("Unknown argument " + args[i] + ". Use: [offline|guest] [first-run] [loopback|matchmaking] [frames N] [data DIR] [port N]");
                }
            }
            return options;
        }
    }
}
