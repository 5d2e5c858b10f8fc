/*
 * Return copies of Unity vectors with one component replaced. Vectors are structs passed by value,
 * so the caller's vector is unchanged. For example, new Vector3(1, 2, 3).WithY(0) returns (1, 0,
 * 3) while the original keeps y = 2.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public static class VectorExtensions {
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector2 WithX(this Vector2 value, float newX)
	{
		value.x = newX;
		return value;
	}
        
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector2 WithY(this Vector2 value, float newY)
	{
		value.y = newY;
		return value;
	}
        
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector3 WithX(this Vector3 value, float newX)
	{
		value.x = newX;
		return value;
	}
        
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector3 WithY(this Vector3 value, float newY)
	{
		value.y = newY;
		return value;
	}
        
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector3 WithZ(this Vector3 value, float newZ)
	{
		value.z = newZ;
		return value;
	}
}
