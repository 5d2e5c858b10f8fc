/*
 * Mutable holder of three login-related values, with no logic of its own.
 */
namespace Source.Game.UI.Login
{
  public sealed class SBIDContext
  {
    public bool LogIn { get; set; }
    public string MidatorID { get; set; }
    public bool ForceRestartWhenRegistered { get; set; }
  }
}
