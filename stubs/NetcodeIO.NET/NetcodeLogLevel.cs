// Stand-in for Netcode.IO.NET's NetcodeLogLevel (the library is not served by NuGet): how much the server prints.
namespace NetcodeIO.NET
{
    public enum NetcodeLogLevel
    {
        None = 0,
        Error = 1,
        Info = 2,
        Debug = 3
    }
}
