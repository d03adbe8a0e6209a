// The host's part of the engine: builds the game's scenes (init, updatedMain, start) in the place of
// Unity's scene files, with the objects, components and field links the scripts expect.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Scenes
{
	/// <summary>
	/// A level's index is its place in this list, so the player's Load looks a name up here and
	/// init is level 0.
	/// </summary>
	public static List<KeyValuePair<string, Action>> All()
	{
		return new List<KeyValuePair<string, Action>>
		{
			new KeyValuePair<string, Action>("init", Init),
			new KeyValuePair<string, Action>("updatedMain", UpdatedMain),
			new KeyValuePair<string, Action>("start", Start),
		};
	}

	/// <summary>
	/// While a scene is being built the engine holds back Awake and OnEnable, so those calls come
	/// only after every object exists and every field link below has been set.
	/// </summary>
	static GameObject Make(string name, GameObject parent, params Type[] components)
	{
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.SetParent(parent.transform, false);
		foreach (Type type in components) go.AddComponent(type);
		return go;
	}

	static void Init()
	{
		Make("initializer", null, typeof(Initializer));
	}

	static void UpdatedMain()
	{
		// Both controllers and the input manager share one object, so GetComponent called from any
		// of them reaches the others.
		GameObject game = Make("game", null, typeof(DalvovanTempController), typeof(DalvovanChatController), typeof(InputManager));
		GameObject chat = Make("chat", null, typeof(CustomScrollRect), typeof(EventTrigger));
		Make("scrollRect", chat);
		Make("typingAnimation", chat, typeof(Text)).GetComponent<Text>().text = "...";
		// Given the tag loadingMask so it can be found with FindGameObjectWithTag; no field set
		// here points to it.
		Make("loadingMask", null, typeof(Image)).tag = "loadingMask";
		Make("splash", null, typeof(SplashRoutine));
		GameObject heart = Make("heart", null, typeof(HeartMonitorEffect));
		// The heart effect lives on its own root object, so the controller gets it through this
		// field, set by hand.
		game.GetComponent<DalvovanTempController>().heartMonitorEffect = heart.GetComponent<HeartMonitorEffect>();

		GameObject menu = Make("menu", null, typeof(MenuController), typeof(Animator));
		Make("dalvovanButton", menu, typeof(Image), typeof(Button));
		GameObject buttons = Make("buttons", menu);
		// Each button gets a text child and an icon child; the player's Click matches a button by
		// its name, such as watch, or by the text of the first Text found below it.
		foreach (string name in new[] { "watch", "language", "checkpoint", "moreGames", "like", "fastMode", "restart", "music", "sound" })
		{
			GameObject button = Make(name, buttons, typeof(Image), typeof(Button));
			Make("text", button, typeof(Text), typeof(LayoutElement));
			Make("icon", button, typeof(Image), typeof(LayoutElement));
		}

		GameObject checkpoints = Make("checkpointList", null, typeof(CheckpointListController));
		CheckpointListController checkpointList = checkpoints.GetComponent<CheckpointListController>();
		checkpointList.checkpointPool = Make("checkpointPool", checkpoints).GetComponent<RectTransform>();
		checkpointList.closeButton = Make("closeButton", checkpoints, typeof(Image), typeof(Button)).GetComponent<Button>();

		GameObject languages = Make("languageList", null, typeof(LanguageListController));
		Make("content", languages);
		languages.GetComponent<LanguageListController>().closeButton = Make("closeButton", languages, typeof(Image), typeof(Button)).GetComponent<Button>();

		GameObject watch = Make("watchScreen", null, typeof(WatchScreenController));
		watch.GetComponent<WatchScreenController>().closeButton = Make("closeButton", watch, typeof(Image), typeof(Button)).GetComponent<Button>();
	}

	static void Start()
	{
		// The title buttons are wired in code: clicking newGame calls StartNew and clicking
		// continue calls Continue on the same TempController.
		TempController title = Make("title", null, typeof(TempController)).GetComponent<TempController>();
		Make("newGame", title.gameObject, typeof(Image), typeof(Button)).GetComponent<Button>().onClick.AddListener(title.StartNew);
		Make("continue", title.gameObject, typeof(Image), typeof(Button)).GetComponent<Button>().onClick.AddListener(title.Continue);
	}
}
