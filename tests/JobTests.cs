using System.Linq;
using UnityEngine;
using Xunit;

public class JobTests
{
	[Fact]
	public void StartInitializesOneSignalAndOpensTheGame()
	{
		// Cleared first so the check below shows Start assigned the id, not a value left by an
		// earlier test.
		OneSignal.appId = null;
		Play.Start("init");
		Play.Wait(0.2f);
		Assert.Equal("YOUR_ONESIGNAL_APP_ID", OneSignal.appId);
		// The init scene hands over to the scene at build index 1.
		Assert.Equal(1, Application.loadedLevel);
		Assert.Contains("chat", Play.Screen);
	}

	[Fact]
	public void TitleContinuesTheSavedGameAndNewGameWipesIt()
	{
		Play.Start("updatedMain");
		Play.Until("Hello?");
		// Quitting and then resetting the static state stands in for a new process, so "continue"
		// can only restore the chat from what was saved.
		Player.Quit();
		Play.ResetGame();
		Player.Load("start");
		Play.Click("continue");
		Play.Wait(0.5f);
		Assert.Contains("Hello?", Play.Screen);

		// The language is read from prefs on load, so the new game runs in German.
		PlayerPrefs.SetInt("hs_qe_appLanguage", (int)SystemLanguage.German);
		Player.Load("start");
		Play.Click("newGame");
		Play.Wait(1.5f);
		// The old chat is gone: only the new game's opening busy message is shown after 1.5 s.
		Assert.DoesNotContain("Hallo?", Play.Screen);
		Assert.Contains("[Maks ist beschäftigt]", Play.Screen);
	}

	[Fact]
	public void MessagesArriveAfterTheirDelaysWithTypingBusyMessagesAndVariables()
	{
		Play.Start("updatedMain");
		// True captures the error stream; nothing may be logged as an error while the story
		// starts.
		Assert.DoesNotContain("ERROR", Play.Output(() => Play.Wait(1.5f), true));
		Assert.Contains("[Maks is busy]", Play.Screen);
		Assert.DoesNotContain("typingAnimation", Play.Screen);
		Play.Until("typingAnimation");
		Play.Wait(0.5f);
		RectTransform chat = Object.FindObjectOfType<CustomScrollRect>().transform.FindChild("scrollRect") as RectTransform;
		Vector2 shown = chat.anchoredPosition;
		// While Maks is typing, a drag leaves the chat's scroll position unchanged.
		Player.Drag(300f);
		Assert.Equal(shown, chat.anchoredPosition);
		Assert.DoesNotContain("Hello?", Play.Screen);
		Play.Until("Hello?");
		Play.Until("My watch says my pulse is 90.");
	}

	[Fact]
	public void AnAnswerKillsTheChooserAndTheStoryFollowsIt()
	{
		Play.Start("updatedMain");
		Play.Until("a_up [button]");
		Play.Wait(0.3f);
		// A second after clicking a_up the chooser is still in Default; only the "Go up" button
		// settles it.
		Play.Click("a_up");
		Play.Wait(1f);
		AnswerChooser chooser = Object.FindObjectOfType<AnswerChooser>();
		Assert.Equal(AnswerChooser.State.Default, chooser.state);

		Play.Click("Go up");
		// Description format seen here: "chooser_0;:a_up:a_down;" before the answer, then the flag
		// becomes 1 and the chosen id is appended.
		Assert.Equal("chooser_1;:a_up:a_down;a_up", chooser.GetDescriptionString());
		// A killed chooser ignores further answers, but its text stays on screen.
		Assert.False(Player.Click("a_down"));
		Play.Until("The tunnel is steep.");
		Assert.Contains("a_down", Play.Screen);
	}

	[Fact]
	public void PulseSteersTheStoryAndTheHeartBeatsAtIt()
	{
		Play.Start("updatedMain");
		Play.Answer("a_up");
		Play.Until("I have to stop, my pulse is 120.");
		Assert.Equal(120f, GlobalStat.variables["pulse"]);
		Transform heart = Object.FindObjectOfType<HeartMonitorEffect>().transform;
		int beats = 0;
		bool beating = false;
		// 90 frames of 1/30 s is 3 s; at pulse 120 (2 beats a second) that gives about 6 rising
		// edges above scale 1.05, and the range allows one either way.
		for (int frame = 0; frame < 90; frame++)
		{
			Play.Wait(Player.step);
			if (heart.localScale.x > 1.05f && !beating) beats++;
			beating = heart.localScale.x > 1.05f;
		}
		Assert.InRange(beats, 5, 7);
	}

	[Fact]
	public void TheStoryEndsInFailOrSuccess()
	{
		// ToCrack restarts the game, so both endings start from the same point.
		Play.ToCrack();
		Play.Click("a_jump");
		Play.Until("[Maks fell into the crack. The signal is lost.]");

		Play.ToCrack();
		Play.Click("a_wait");
		Play.Until("pulse 70.");
		Play.Until("[Maks is out of the cave. You saved him.]");
	}

	[Fact]
	public void ACheckpointBringsBackItsChatAndVariables()
	{
		Play.ToCrack();
		Play.Click("a_jump");
		Play.Until("[Maks fell");
		Play.OpenMenu();
		Play.Click("checkpoint");
		// Only the checkpoint passed on the way up is listed; its entry is clicked by its saved
		// time.
		Assert.Equal(new[] { "cp_ledge" }, GlobalStat.checkpoints);
		Play.Click(GlobalStat.checkpointsTime[0]);
		Play.Until("a_jump [button]");
		Assert.DoesNotContain("[Maks fell", Play.Screen);
		// The checkpoint restores the chat up to the jump choice and the pulse it had then.
		Assert.Equal(120f, GlobalStat.variables["pulse"]);
		Play.Wait(1f);
		Play.Click("a_around");
		Play.Until("[Maks is out of the cave.");
		// A pause and resume after the ending must not drop the ending text.
		Player.Pause(true);
		Player.Pause(false);
		Play.Wait(1f);
		Assert.Contains("[Maks is out of the cave.", Play.Screen);
	}

	[Fact]
	public void WhatFellDueWhileAwayIsShownAndTheQuestionAskedAgain()
	{
		Play.Start("updatedMain");
		Play.Until("Hello?");
		Play.Wait(0.5f);
		Player.Pause(true);
		// Pausing schedules a notification for the next message, prefixed with the sender.
		Assert.Contains(UM_NotificationController.Instance.notifications, n => n.EndsWith("Maks: There are two tunnels here: one goes up, the other goes down to running water. Which one?"));
		// Moving the scheduling time 60 s back makes everything due in that minute show at once on
		// resume.
		PlayerPrefs.SetString("hs_qe_schedulingTime", (Utils.GetTime() - 60).ToString());
		Player.Pause(false);
		Play.Wait(1f);
		Assert.Contains("My watch says my pulse is 90.", Play.Screen);
		Play.Answer("a_down");
		Play.Until("The water is cold");
	}

	[Fact]
	public void AfterQuittingTheChatComesBackAScreenfulAtATime()
	{
		Play.ToCrack();
		GlobalStat.fastMode = false;
		Play.Click("a_wait");
		Play.Until("I caught my breath");
		Play.Wait(1.5f);
		Player.Quit();
		// The saved chat ends with a newline, so the split has one empty item, hence minus one.
		int saved = GlobalStat.GetChatString().Split('\n').Length - 1;
		Play.ResetGame();
		Player.Load("updatedMain");
		Play.Wait(1f);
		// On reload only part of the saved rows is built at first; at least one, never all.
		Assert.InRange(Play.Count("textBlock(Clone)") + Play.Count("dalvovanAnswerChooser(Clone)"), 1, saved - 1);
		Assert.Contains("I caught my breath", Play.Screen);
		Assert.DoesNotContain("Hello?", Play.Screen);
		Play.Until("[Maks is out of the cave.");
	}

	[Fact]
	public void TheLanguageScreenSwitchesTextsAndKeepsProgress()
	{
		Play.Start("updatedMain");
		Play.Until("Hello?");
		Play.OpenMenu();
		Play.Click("language");
		DalvovanTempController controller = Object.FindObjectOfType<DalvovanTempController>();
		Play.Click("English");
		Play.Wait(0.5f);
		// A UnityEngine.Object converts to false once destroyed, so choosing the current language
		// keeps the controller alive.
		Assert.True(controller);

		Play.Click("Deutsche");
		Play.Until("Hallo? Ist da jemand?");
		Assert.Equal(SystemLanguage.German, GlobalStat.language);
		Play.OpenMenu();
		Assert.Contains("\"Sprache\"", Play.Screen);
		// Called again on an already German menu; it only has to run without throwing.
		Object.FindObjectOfType<MenuController>().UpdateLocalization();
	}

	[Fact]
	public void TheMenuTogglesFastModeRestartsAndFollowsSettings()
	{
		Play.Start("updatedMain");
		Play.Wait(0.5f);
		Play.OpenMenu();
		Assert.Contains("icon <fastModeOff>", Play.Screen);
		Assert.Contains("icon <musicOn>", Play.Screen);
		Assert.Contains("icon <soundOn>", Play.Screen);
		Assert.DoesNotContain("watch", Play.Screen);
		Play.Click("fastMode");
		Assert.True(GlobalStat.fastMode);
		Assert.Contains("icon <fastModeOn>", Play.Screen);
		Assert.Contains("\"Fast mode off\"", Play.Screen);
		// False captures standard output, where OpenURL is logged.
		string opened = Play.Output(() => { Play.Click("Rate us"); Play.Click("More games"); }, false);
		Assert.Contains("OpenURL https://play.google.com/store/apps/details?id=com.example.storygame", opened);
		Assert.Contains("OpenURL https://play.google.com/store/apps/dev?id=", opened);

		Play.Click("music");
		Play.Click("sound");
		Assert.Contains("icon <musicOff>", Play.Screen);
		Assert.Contains("\"Music on\"", Play.Screen);
		Assert.Contains("icon <soundOff>", Play.Screen);
		GlobalStat.musicEnabled = GlobalStat.soundEnabled = true;
		GlobalStat.LoadSettings();
		// Music and sound off are persisted, so reloading overrides the in-memory true.
		Assert.False(GlobalStat.musicEnabled || GlobalStat.soundEnabled);

		Play.Until("Which one?");
		Play.Click("restart");
		Play.Wait(0.5f);
		Assert.DoesNotContain("Which one?", Play.Screen);
		Assert.Equal(string.Empty, GlobalStat.GetChatString());
		Play.OpenMenu();
		Assert.Contains("icon <soundOff>", Play.Screen);
		// A second OpenMenu closes the menu, so its restart button is gone.
		Play.OpenMenu();
		Assert.DoesNotContain("restart", Play.Screen);

		RectTransform language = Object.FindObjectOfType<MenuController>().transform.FindChild("buttons/language").GetComponent<RectTransform>();
		Play.Click("dalvovanButton");
		Play.Wait(0.75f);
		// A click while the menu animates is allowed to fail; after a full open and close the
		// language button must still be back at (0, 458).
		Player.Click("dalvovanButton");
		Play.Wait(1.5f);
		Play.OpenMenu();
		Play.OpenMenu();
		Assert.Equal(new Vector2(0f, 458f), language.anchoredPosition);

		Play.OpenMenu();
		Play.Click("dalvovanButton");
		Play.Wait(0.85f);
		Play.Click("checkpoint");
		Play.Wait(1f);
		// The checkpoint list replaces the menu buttons until the menu is opened again.
		Assert.Contains("checkpointList", Play.Screen);
		Assert.DoesNotContain("restart", Play.Screen);
		Play.OpenMenu();
		Assert.Contains("restart", Play.Screen);
		Assert.Equal(new Vector2(0f, 458f), language.anchoredPosition);
	}

	[Fact]
	public void SplashAndLoadingMaskGoOnceTheChatIsReady()
	{
		Play.Start("updatedMain");
		Assert.Contains("splash", Play.Screen);
		Assert.Contains("loadingMask", Play.Screen);
		Play.Wait(1f);
		Assert.DoesNotContain("splash", Play.Screen);
		Assert.DoesNotContain("loadingMask", Play.Screen);
		Assert.Contains("heart", Play.Screen);
	}

	[Fact]
	public void DraggingALongChatPoolsFarRowsAndBringsThemBack()
	{
		Play.Start("updatedMain");
		// 42 messages and an answered chooser; only 5 to 35 rows may be built, the far ones are
		// pooled.
		PlayerPrefs.SetString("hs_qe_actChat", "message_m_hello;0\n" + string.Concat(Enumerable.Repeat("message_m_water;0\n", 40)) + "message_m_climb;0\nchooser_1;:a_up:a_down;a_up\n");
		Play.Wait(1f);
		int rows = Play.Count("textBlock(Clone)");
		Assert.InRange(rows, 5, 35);
		Assert.DoesNotContain("Hello?", Play.Screen);
		// Dragging toward the top brings back the first message while the last one is pooled, and
		// the reverse below.
		for (int i = 0; i < 30 && !Play.Screen.Contains("Hello?"); i++) Player.Drag(-1500f);
		Assert.Contains("Hello?", Play.Screen);
		Assert.DoesNotContain("The tunnel is steep.", Play.Screen);
		for (int i = 0; i < 30 && !Play.Screen.Contains("The tunnel is steep."); i++) Player.Drag(1500f);
		Assert.Contains("The tunnel is steep.", Play.Screen);
		Assert.DoesNotContain("Hello?", Play.Screen);
	}

	[Fact]
	public void AnOldSaveIsConvertedToTheNewChat()
	{
		Play.Start("updatedMain");
		// Old format: entries end with "&&&\n", a busy line carries "###" and its count, a chooser
		// lists its answers with the chosen one last. "Maks is busy###3" becomes "message_busy;3".
		PlayerPrefs.SetString("hs_qe_chat", "Hello? Is anyone there? The signal is weak, but this chat seems to work.&&&\nMaks is busy###3&&&\n"
			+ "a_up&&&a_down&&&a_up&&&\nThe tunnel is steep. I am climbing on my hands and knees.&&&\n");
		Play.Wait(1f);
		Assert.Contains("[Maks is busy]", Play.Screen);
		Assert.Contains("a_down", Play.Screen);
		Play.Until("My pulse is 0.");
		Player.Quit();
		// The old key is removed once the converted chat is saved.
		Assert.False(PlayerPrefs.HasKey("hs_qe_chat"));
		Assert.StartsWith("message_m_hello;0\nmessage_busy;3\nchooser_1;:a_up:a_down;a_up\nmessage_m_climb;0\n", GlobalStat.GetChatString());
	}

	[Fact]
	public void TheLastChooserPooledBelowTheViewIsKeptAndAnswered()
	{
		Play.Start("updatedMain");
		// An open chooser_0 at the bottom of 41 messages, dragged out of view so it gets pooled.
		PlayerPrefs.SetString("hs_qe_actChat", string.Concat(Enumerable.Repeat("message_m_climb;0\n", 40)) + "message_m_tunnels;0\nchooser_0;:a_up:a_down;\n");
		Play.Wait(1f);
		for (int i = 0; i < 20 && Play.Screen.Contains("a_up [button]"); i++) Player.Drag(-100f);
		Player.Pause(true);
		Player.Pause(false);
		Play.Until("a_up [button]");

		for (int i = 0; i < 20 && Play.Screen.Contains("a_up [button]"); i++) Player.Drag(-100f);
		Play.Wait(2f);
		// Answering the pooled chooser must still kill it and save it as chooser_1 with the
		// answer.
		Object.FindObjectOfType<DalvovanTempController>().ScheduleNotificationAnswer("a_down");
		Play.Until("The water is cold");
		Player.Quit();
		Assert.Contains("chooser_1;:a_up:a_down;a_down\n", GlobalStat.GetChatString());
		Assert.DoesNotContain("chooser_0", GlobalStat.GetChatString());
	}

	[Fact]
	public void IPhoneNotificationsOnlyLogTheirDummyLinesHere()
	{
		Play.Start("updatedMain");
		Play.Wait(0.1f);
		string log = Play.Output(() =>
		{
			// On this platform the iOS sender only logs dummy lines to the error stream.
			new GameObject("test").AddComponent<DalvovanTestNotificationController>().DalvovanSchedule("a_up");
			IOSDalvovanNotificationSender.instance.ScheduleLocalNotification("text", 5);
			IOSDalvovanNotificationSender.instance.ClearLocalNotifications();
		}, true);
		Assert.Contains("DUMMY SCHEDULING NOTIFICATION WITH ANSWERS IOS", log);
		Assert.Contains("DUMMY SCHEDULING NOTIFICATION IOS", log);
		Assert.Contains("DUMMY CLEARING ALL NOTIFICATIONS", log);

		Play.Until("a_down [button]");
		Object.FindObjectOfType<DalvovanTempController>().ScheduleNotificationAnswer("a_down");
		Play.Until("The water is cold");
		Assert.Equal("chooser_1;:a_up:a_down;a_down", Object.FindObjectOfType<AnswerChooser>().GetDescriptionString());
		// The scheduled answer is cleared once it has been applied.
		Assert.Equal(string.Empty, GlobalStat.scheduledNotificationAnswer);
	}

	[Fact]
	public void TheOptimizationControllerHidesItsChildFarFromTheScreen()
	{
		Player.Reset(Scenes.All());
		GameObject row = new GameObject("row");
		GameObject content = new GameObject("content");
		content.transform.SetParent(row.transform, false);
		row.AddComponent<DalvovanOptimizationController>();
		float[] positions = { 9f, 7f, 5f, -7f, -9f };
		// The child stays active only near the screen: shown at 5 and -7, hidden at 7, 9 and -9.
		bool[] shown = { false, false, true, true, false };
		for (int i = 0; i < positions.Length; i++)
		{
			row.transform.position = new Vector3(0f, positions[i], 0f);
			Play.Wait(Player.step);
			Assert.Equal(shown[i], content.activeSelf);
		}
	}
}
