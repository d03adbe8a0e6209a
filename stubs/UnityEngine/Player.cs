// Stand-in for the Unity 5 player: takes the host's scenes, runs frames (in real time on the console,
// by a fixed step in tests) and plays the part of the device: touches, clicks, pause and quit.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
	public static class Player
	{
		public static float step = 1f / 30f;
		static bool realTime, paused;
		static Stopwatch clock = Stopwatch.StartNew();
		static double lastFrame;

		public static void Reset(List<KeyValuePair<string, Action>> scenes)
		{
			Engine.Reset();
			Engine.scenes = scenes;
			paused = false;
		}

		public static void Load(string scene)
		{
			Engine.LoadLevel(Engine.IndexOf(scene));
		}

		public static void Frame()
		{
			if (!realTime)
			{
				if (!paused) Engine.Frame(step);
				return;
			}
			double now = clock.Elapsed.TotalSeconds;
			if (now - lastFrame < 1.0 / 60.0) Thread.Sleep(TimeSpan.FromSeconds(1.0 / 60.0 - (now - lastFrame)));
			now = clock.Elapsed.TotalSeconds;
			if (!paused) Engine.Frame((float)(now - lastFrame));
			lastFrame = now;
		}

		public static void Wait(float seconds)
		{
			double end = realTime ? clock.Elapsed.TotalSeconds + seconds : 0;
			for (float passed = 0f; realTime ? clock.Elapsed.TotalSeconds < end : passed < seconds; passed += step) Frame();
		}

		/// <summary>
		/// Calls onClick of the first matching enabled, interactable button directly, with no
		/// raycast, so a button covered by another object is still clicked, unlike a click routed
		/// through Unity's EventSystem.
		/// </summary>
		public static bool Click(string nameOrText)
		{
			foreach (GameObject go in Engine.Objects(true))
			{
				Button button = go.GetComponent<Button>();
				if (button == null || !button.enabled || !button.interactable) continue;
				Text text = go.GetComponentInChildren<Text>();
				if (go.name != nameOrText && (text == null || text.text != nameOrText)) continue;
				Call(button.onClick.Invoke);
				return true;
			}
			return false;
		}

		public static void Drag(float dy)
		{
			Vector2 start = new Vector2(540f, 1024f);
			Touch(TouchPhase.Began, start);
			// Drag events go to every enabled EventTrigger whatever the touch position, and no
			// Drag events come between begin and end, whereas Unity sends them only to the object
			// under the pointer.
			Trigger(EventTriggerType.BeginDrag);
			for (int i = 1; i <= 10; i++) Touch(TouchPhase.Moved, start + new Vector2(0f, dy * i / 10f));
			Trigger(EventTriggerType.EndDrag);
			Touch(TouchPhase.Ended, start + new Vector2(0f, dy));
			Input.touches = new Touch[0];
		}

		static void Touch(TouchPhase phase, Vector2 position)
		{
			Input.touches = new[] { new Touch { phase = phase, position = position } };
			Frame();
		}

		static void Trigger(EventTriggerType type)
		{
			foreach (GameObject go in Engine.Objects(true))
			{
				EventTrigger trigger = go.GetComponent<EventTrigger>();
				if (trigger == null || !trigger.enabled) continue;
				foreach (EventTrigger.Entry entry in trigger.triggers.Where(e => e.eventID == type).ToArray())
					Call(() => entry.callback.Invoke(new BaseEventData()));
			}
		}

		static void Call(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				Engine.LogException(e);
			}
		}

		public static void Pause(bool pause)
		{
			paused = pause;
			SendAll("OnApplicationPause", pause);
		}

		public static void Quit()
		{
			SendAll("OnApplicationQuit");
			PlayerPrefs.Save();
		}

		static void SendAll(string message, params object[] args)
		{
			foreach (GameObject go in Engine.Objects(true))
				foreach (MonoBehaviour m in go.components.OfType<MonoBehaviour>().ToArray())
					if (m.awakened) Engine.Send(m, message, args);
		}

		public static string Show()
		{
			StringBuilder screen = new StringBuilder();
			foreach (GameObject go in Engine.Objects(true))
			{
				int depth = 0;
				for (Transform t = go.transform.parent; t != null; t = t.parent) depth++;
				screen.Append(' ', depth * 2).Append(go.name);
				foreach (Component c in go.components)
				{
					if (c is Text text) screen.Append(" \"").Append(text.text).Append('"');
					if (c is Image image && image.sprite) screen.Append(" <").Append(image.sprite.name).Append('>');
					if (c is Button button && button.enabled && button.interactable) screen.Append(" [button]");
				}
				screen.Append('\n');
			}
			return screen.ToString();
		}

		public static void Run(List<KeyValuePair<string, Action>> scenes, string scene)
		{
			Reset(scenes);
			realTime = true;
			PlayerPrefs.file = "PlayerPrefs.txt";
			PlayerPrefs.Load();
			Load(scene);
			BlockingCollection<string> commands = new BlockingCollection<string>();
			new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null) commands.Add(line);
				commands.CompleteAdding();
			}) { IsBackground = true }.Start();
			while (true)
			{
				Frame();
				string command;
				while (commands.TryTake(out command))
					if (!Command(command.Trim())) return;
				if (commands.IsCompleted)
				{
					Quit();
					return;
				}
			}
		}

		static bool Command(string line)
		{
			string[] words = line.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
			string argument = words.Length > 1 ? words[1] : string.Empty;
			switch (words.Length > 0 ? words[0] : string.Empty)
			{
				case "show": Console.Write(Show()); break;
				case "click": if (!Click(argument)) Console.WriteLine("no button " + argument); break;
				case "drag": Drag(float.Parse(argument)); break;
				case "wait": Wait(float.Parse(argument)); break;
				case "pause": Pause(true); break;
				case "resume": Pause(false); break;
				case "quit": Quit(); return false;
				case "": break;
				default: Console.WriteLine("commands: show, click X, drag DY, wait S, pause, resume, quit"); break;
			}
			return true;
		}
	}
}
