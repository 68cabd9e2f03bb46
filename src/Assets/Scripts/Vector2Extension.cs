using UnityEngine;

public static class Vector2Extension //a class that allows us to rotate vector2s
{
	public static Vector2 Rotate(this Vector2 v, float degrees) 
	{
		return Quaternion.Euler(0, 0, degrees) * v;
	}
}
