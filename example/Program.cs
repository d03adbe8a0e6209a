/*
 * Starts the player on the scene named by the first argument, else on init.
 */
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		Player.Run(Scenes.All(), args.Length > 0 ? args[0] : "init");
	}
}
