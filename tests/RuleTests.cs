/*
 * Drives the story's rules without playing a scene. LoadStory loads the texts and the event config
 * straight into the engine's static state, and Walk asks GameConfigManager for the event chain
 * from one event. The remaining tests load the played scene through Play and build chat elements
 * from their description strings.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RuleTests
{
	static void LoadStory(SystemLanguage language)
	{
		// Resets the engine and the game's static state so each call starts as a fresh process,
		// then loads the config for the chosen language.
		Player.Reset(Scenes.All());
		Play.ResetGame();
		GlobalStat.language = language;
		LocalizationManager.LoadXML();
		GameConfigManager.LoadXML();
		UIFactory.Init();
		// Pulse 90 is the starting value the walks below compute from.
		GlobalStat.variables["pulse"] = 90f;
	}

	/// <summary>
	/// Returns the chain as "id@tempTime" pairs joined by spaces. For example, "act_up@1 m_climb@5"
	/// means act_up at time 1 and m_climb at time 5.
	/// </summary>
	static string Walk(string id, float time)
	{
		List<DalvovanEventDescriptor> sequence = new List<DalvovanEventDescriptor>();
		DalvovanEventDescriptor start = GameConfigManager.GetEvent(id);
		GameConfigManager.GetSequence(start, ref sequence, time, start, false);
		return string.Join(" ", sequence.Select(e => e.id + "@" + e.tempTime));
	}

	[Fact]
	public void TheSequenceRunsOnTempVariablesAndStopsAtAnswers()
	{
		LoadStory(SystemLanguage.English);
		// The chain ends on the three answers of the crack, all at time 12, because it stops where
		// the player must choose.
		Assert.Equal("act_up@1 m_climb@5 m_tired@7 m_rest@10 cp_ledge@10 m_crack@12 a_jump@12 a_around@12 a_wait@12", Walk("act_up", 1f));
		// The walk computes pulse 120 only in the temp variables, and the real value stays 90.
		Assert.Equal(90f, GlobalStat.variables["pulse"]);
		Assert.Equal(120f, GlobalStat.GetTempVar("pulse"));
		Assert.Equal("I have to stop, my pulse is 120. I can hardly breathe.", GlobalStat.GetTempText("m_tired"));

		GlobalStat.ApplyTempVariables();
		// Times follow the start time even when it is negative: from -2, m_water lands at 1 and
		// m_calm at 3.
		Assert.StartsWith("act_down@-2 m_water@1 m_calm@3 ", Walk("act_down", -2f));
		Assert.Equal("My pulse is 80. I feel fine and can go on.", GlobalStat.GetTempText("m_calm"));
	}

	[Fact]
	public void PausingWhileMaksTypesKeepsTheStoryGoing()
	{
		Play.Start("updatedMain");
		// Waits for the typing animation under the chooser's row, so the pause falls while a
		// message is being typed.
		Play.Until("dalvovanAnswerChooser(Clone)\n      typingAnimation");
		string log = Play.Output(() => Player.Pause(true), true);
		Assert.DoesNotContain("ERROR", log);
		Player.Pause(false);
		Play.Until("Hello?");
		// After Hello? and another 4.8 s, the next message is still being typed.
		Play.Wait(4.8f);
		Assert.Contains("typingAnimation", Play.Screen);
		Assert.DoesNotContain("my pulse is 90.", Play.Screen);
		Player.Pause(true);
		// Moving the scheduling time a minute back lets the resume act as if the message fell due
		// while away.
		PlayerPrefs.SetString("hs_qe_schedulingTime", (Utils.GetTime() - 60).ToString());
		Player.Pause(false);
		Play.Until("a_up [button]");
		Assert.Contains("My watch says my pulse is 90.", Play.Screen);
	}

	[Fact]
	public void TextsFallBackToEnglishAndAreFoundById()
	{
		// An enum value cast from 0 is expected to give the English text, and an unknown id gives
		// an empty string.
		LoadStory((SystemLanguage)0);
		Assert.Equal("Maks is busy", LocalizationManager.GetString("busy"));
		Assert.Equal(string.Empty, LocalizationManager.GetString("nothing"));

		LoadStory(SystemLanguage.German);
		Assert.Equal("busy", LocalizationManager.GetIdByText("Maks ist beschäftigt"));
		// GetIdByText searches only the loaded language, so the English text has no id under
		// German.
		Assert.Null(LocalizationManager.GetIdByText("Maks is busy"));
		Assert.Equal("Sprache", LocalizationManager.GetButtonText("language"));
	}

	[Fact]
	public void ACheckpointKeepsItsVariablesAndIsSavedOnce()
	{
		LoadStory(SystemLanguage.English);
		GlobalStat.LoadProgress(string.Empty);
		GlobalStat.SetTempText("m_tired", string.Empty);
		Assert.True(GlobalStat.SaveCheckpoint("cp_ledge"));
		// A second save of the same checkpoint returns false.
		Assert.False(GlobalStat.SaveCheckpoint("cp_ledge"));
		GlobalStat.SaveProgress();
		// Overwriting pulse shows that LoadProgress restores the checkpoint's own value of 90.
		GlobalStat.variables["pulse"] = 160f;
		GlobalStat.LoadProgress("cp_ledge");
		Assert.Equal(90f, GlobalStat.variables["pulse"]);
		Assert.Equal(string.Empty, GlobalStat.GetTempText("m_tired"));
		Assert.Equal(new[] { "cp_ledge" }, GlobalStat.checkpoints);
		Assert.Equal("cp_ledge", GlobalStat.lastCheckpoint);
	}

	[Fact]
	public void ElementsDescribeThemselvesAndAChooserDies()
	{
		LoadStory(SystemLanguage.English);
		MessageBlock block = UIFactory.GetMessageBlock();
		block.InitWithString("message_f_fall;1");
		block.UpdateVisuals();
		AnswerChooser chooser = UIFactory.GetAnswerChooser();
		chooser.InitWithString("chooser_0;:a_up:a_down;");
		chooser.UpdateVisuals();
		Play.Wait(Player.step);
		Assert.Equal("message_f_fall;1", block.GetDescriptionString());
		Assert.Equal("[Maks fell into the crack. The signal is lost.]", block.GetComponentInChildren<Text>().text);
		Assert.Equal("chooser_0;:a_up:a_down;", chooser.GetDescriptionString());
		// Each of the two answers of the live chooser shows one "[button]" line.
		Assert.Equal(2, Play.Count("[button]"));

		// Kill turns chooser_0 into chooser_1 with the answer appended. KillChooser gives the same
		// result from the string alone.
		chooser.Kill("a_down");
		Assert.Equal("chooser_1;:a_up:a_down;a_down", chooser.GetDescriptionString());
		Assert.Equal(chooser.GetDescriptionString(), AnswerChooser.KillChooser("chooser_0;:a_up:a_down;", "a_down"));
		Assert.Equal(0, Play.Count("[button]"));
	}
}
