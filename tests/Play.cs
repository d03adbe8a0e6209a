using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game's scenes on a fresh engine and plays them by a fixed step, as the program does.
static class Play
{
	public static void Start(string scene)
	{
		Player.Reset(Scenes.All());
		// Waits advance in whole steps, so Until and Answer time out after a fixed number of
		// frames.
		Player.step = 1f / 30f;
		ResetGame();
		Player.Load(scene);
	}

	// the static state of a fresh process
	public static void ResetGame()
	{
		GlobalStat.variables.Clear();
		GlobalStat.ApplyTempVariables();
		GlobalStat.ClearTempText();
		GlobalStat.fastMode = GlobalStat.initialized = GlobalStat.scheduled = false;
		GlobalStat.checkpointToLoad = GlobalStat.scheduledNotificationAnswer = string.Empty;
	}

	public static string Screen { get { return Player.Show(); } }

	public static void Wait(float seconds) { Player.Wait(seconds); }

	// waits until the screen shows the text, at most a minute of game time
	public static void Until(string text)
	{
		// 1800 steps of 1/30 s is 60 s of game time.
		for (int i = 0; i < 1800 && !Screen.Contains(text); i++) Player.Wait(Player.step);
		Assert.Contains(text, Screen);
	}

	public static void Click(string button)
	{
		Assert.True(Player.Click(button), "no button " + button + " on\n" + Screen);
	}

	// clicks an answer once its chooser has appeared
	public static void Answer(string id)
	{
		Until(id + " [button]");
		// The chooser gets a second after appearing before the click.
		Wait(1f);
		Click(id);
	}

	public static void OpenMenu()
	{
		Click("dalvovanButton");
		// 1.2 s lets the menu animation finish; calling this again closes the menu.
		Wait(1.2f);
	}

	public static int Count(string text)
	{
		// Counts lines containing the text, not occurrences.
		return Screen.Split('\n').Count(line => line.Contains(text));
	}

	// plays with fast mode to the crack (second chooser), going up at the first one
	public static void ToCrack()
	{
		Start("updatedMain");
		Wait(0.5f);
		GlobalStat.fastMode = true;
		Answer("a_up");
		Until("a_jump [button]");
		Wait(1f);
	}

	public static string Output(Action action, bool error)
	{
		TextWriter saved = error ? Console.Error : Console.Out;
		StringWriter output = new StringWriter();
		if (error) Console.SetError(output); else Console.SetOut(output);
		try
		{
			action();
		}
		finally
		{
			if (error) Console.SetError(saved); else Console.SetOut(saved);
		}
		return output.ToString();
	}
}
