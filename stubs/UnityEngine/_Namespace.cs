// Stand-in for the Unity engine (not served by any registry): marker so the stub assembly builds.
namespace UnityEngine { }
