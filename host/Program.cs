using System;

namespace Host
{
    /// <summary>
    /// The start: dotnet run --project host -- [offline|guest] [first-run] [loopback] [frames N] [data DIR]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            HostOptions options = HostOptions.Parse(args);
            using (var host = new GameHost(options))
            {
                host.Run();
                if (Environment.GetEnvironmentVariable("H7DEBUG") != null)
                {
                    var c = SYBEVAN.DependencyInjection.Context.ProjectContext.ProjectContainer;
                    foreach (var t in new[] { typeof(Source.Core.Audio.IAudioService), typeof(Source.Core.FTUE.FTUEService), typeof(Source.Core.Debugging.Overlay), typeof(Source.Core.WebServices.IClientAPIService), typeof(Source.Core.NeonService.INeonService), typeof(Source.Core.ArmajetClientService.IArmajetClientService), typeof(Source.Core.ArmajetClientService.IArmajetLoopbackService), typeof(Source.Core.Scenes.ISceneLoader), typeof(Source.Core.WebServices.IAPIService), typeof(Source.Core.Debugging.IDebugService), typeof(Source.Core.Account.AccountService) })
                    {
                        try { Console.WriteLine("DBG " + t.Name + " -> " + (c.Get(t) != null)); } catch (Exception e) { Console.WriteLine("DBG " + t.Name + " !! " + (e.InnerException ?? e).ToString().Split('\n')[0] + " " + string.Join(" | ", System.Linq.Enumerable.Take(System.Linq.Enumerable.Where((e.InnerException ?? e).StackTrace.Split('\n'), l => l.Contains("/work/main/00")), 3))); }
                    }
                }
                GameHost.Print($"stopped after {host.Frame} frames; scenes loaded: {string.Join(", ", host.LoadedScenes)}");
                return host.LoadedScenes.Count > 0 ? 0 : 1;
            }
        }
    }
}
