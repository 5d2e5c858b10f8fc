/*
 * Deployment targets numbered sandbox = 0 through local = 4; ToString yields the lowercase names.
 */
namespace Source.Core.Settings
{
    public enum EnvironmentTarget : int
    {
        sandbox,
        dev,
        stg,
        prod,
        local
    }
}
