/*
 * Exposes SetFpu, whose body is empty, so calling it has no effect.
 */
using UnityEngine;

public static class NORDEVEX_PLUGIN
{
   public static void SetFpu()
	{
	}
}
