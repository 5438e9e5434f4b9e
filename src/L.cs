/*
 * Exposes ||, &&, + and * on long and double, and throwing, as static methods.
 */
using System;

public static class L
{
	public static bool or(bool left, bool right)
	{
		return left || right;
	}

	public static bool and(bool left, bool right)
	{
		return left && right;
	}

	/// <summary>
	/// Declares a result of type T so a throw can sit in any typed expression; it never returns.
	/// </summary>
	public static T throwA<T>(string message = "Exception thrown")
	{
		throw new System.SystemException(message);
	}

	public static long plus(long left, long right)
	{
		return left + right;
	}

	/// <summary>
	/// Overflow wraps silently unless the project compiles in a checked context.
	/// </summary>
	public static long multiply(long left, long right)
	{
		return left * right;
	}

	public static double plus(double left, double right)
	{
		return left + right;
	}

	public static double multiply(double left, double right)
	{
		return left * right;
	}
}
