/*
 * Names the sorting layers as an enum numbered from 0 in declaration order, so reordering or
 * inserting members renumbers every later one.
 */
namespace Source.Game.Graphics
{
    public enum SortingLayer
    {
	    Landscape,
	    Background,
	    Powerups,
	    Default,
	    BackgroundProp,
	    Avatars,
	    Projectiles,
	    ForegroundProp,
	    ProjectileTrails,
	    VisualEffects,
	    Foreground,
	    MuzzleFlash,
	    AvatarUI,
	    UI,
	    JetpackFX,
	    Debug
    }
}
