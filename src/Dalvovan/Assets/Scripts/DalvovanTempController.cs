using UnityEngine;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using WP8Native;

public class DalvovanTempController : MonoBehaviour
{
	public static void Restart(){
		Debug.Log("RESTART");
		// Reset values are saved before the reload so the new scene starts from them.
		GlobalStat.ResetAll ();
		GlobalStat.SaveSettings ();
		GlobalStat.SaveFastMode ();
		Application.LoadLevel (Application.loadedLevel);
	}

	private DalvovanChatController chatController;
	private List<string> messages;
	
	private bool flow;

	private DalvovanEventDescriptor scheduledEvent;
	private List<string> scheduledConsequences;

	private void MakeConsequences(List<string> links){
		List<DalvovanEventDescriptor> choosers = new List<DalvovanEventDescriptor> ();
		List<DalvovanEventDescriptor> events = new List<DalvovanEventDescriptor> ();
		foreach (string linkedEventId in links){
			DalvovanEventDescriptor linkedEvent = GameConfigManager.GetEvent(linkedEventId);
			if(linkedEvent == null){
				Debug.LogError ("No such id in xml (makeConsequences) "+linkedEventId);
				continue;
			}
			events.Add(linkedEvent);			
		}
		
		foreach (DalvovanEventDescriptor eventDescr in events){
			if (eventDescr.type == DalvovanEventDescriptor.Type.Answer)
				choosers.Add (eventDescr);
		}

		// The chooser is shown before any event is scheduled. ScheduleEvent and
		// ScheduleConsequences only overwrite one field each, so when several links qualify, only
		// the last one is kept.
		if (choosers.Count > 0) {
			PresentChooser (choosers);
		}

		foreach (DalvovanEventDescriptor eventDescr in events){
			switch (eventDescr.type) {
			case DalvovanEventDescriptor.Type.Message :
			case DalvovanEventDescriptor.Type.Action :
			case DalvovanEventDescriptor.Type.Fail :
			case DalvovanEventDescriptor.Type.Succes :
				ScheduleEvent(eventDescr);
				break;
			case DalvovanEventDescriptor.Type.Condition :
				CheckCondition(eventDescr);
				break;
			}
		}
	}

	private void CheckCondition(DalvovanEventDescriptor condition){
		// The text has the form name##op##value. The right side is a numeric literal or another
		// variable's name, and "&lt;" and "&gt;" are accepted as escaped forms of < and >.
		string[] splitted = condition.text.Trim().Split(new string[]{"##"}, System.StringSplitOptions.RemoveEmptyEntries);
		string leftName = splitted[0];
		string operation = splitted[1];
		string rightSource = splitted [2];
		float rightValue = 0f;
		bool rightIsNum = false;
		if (float.TryParse(rightSource, out rightValue))
			rightIsNum = true;

		// An unrecognised operator leaves the verdict false, so falseLinks are followed.
		bool verdict = false;
		switch (operation) {
		case "==" :
			verdict = GlobalStat.variables[leftName] == (rightIsNum ? rightValue : GlobalStat.variables[rightSource]);
			break;
		case "<" :
		case "&lt;" :
			verdict = GlobalStat.variables[leftName] < (rightIsNum ? rightValue : GlobalStat.variables[rightSource]);
			break;
		case ">" :
		case "&gt;" :
			verdict = GlobalStat.variables[leftName] > (rightIsNum ? rightValue : GlobalStat.variables[rightSource]);
			break;
		case ">=" :
			verdict = GlobalStat.variables[leftName] >= (rightIsNum ? rightValue : GlobalStat.variables[rightSource]);
			break;
		case "<=" :
			verdict = GlobalStat.variables[leftName] <= (rightIsNum ? rightValue : GlobalStat.variables[rightSource]);
			break;
		}


		ScheduleConsequences (verdict ? condition.links : condition.falseLinks);
	}

	private void PresentChooser(List<DalvovanEventDescriptor> answers){
		// This builds prefix + "0;" + ":id" per option. Example: ids a, b give prefix + "0;:a:b".
		StringBuilder desc = new StringBuilder (AnswerChooser.prefix);
		desc.Append (0).Append (";");
		foreach (DalvovanEventDescriptor option in answers) {
			desc.Append(":").Append(option.id);
		}
		chatController.GetScrollRect ().AddAnimated (desc.ToString());
	}

	private void ScheduleEvent(DalvovanEventDescriptor gameEvent){
		ScheduleEvent (gameEvent, gameEvent.delay);
	}

	private void ScheduleEvent(DalvovanEventDescriptor gameEvent, float delay){
		scheduledEvent = gameEvent;
		// startTime is an absolute Time.time. The busy message is added only when there is a real
		// wait.
		scheduledEvent.startTime = Time.time + delay;
		if (delay > 0)
			AddBusyMessage ();
	}

	private void ScheduleConsequences(List<string> consequences){
		scheduledConsequences = consequences;
	}

	private void Update(){
		if(flow) return;

		// A due event is presented before pending consequences are processed, and the return
		// defers those consequences to a later frame.
		if (scheduledEvent != null) {
			if(GlobalStat.fastMode || Time.time >= scheduledEvent.startTime){
				DalvovanEventDescriptor saveEvent = scheduledEvent;
				scheduledEvent = null;
				PresentEvent(saveEvent);
				return;
			}
		}

		if(scheduledConsequences != null){
			List<string> savedConsequences = scheduledConsequences;
			scheduledConsequences = null;
			MakeConsequences(savedConsequences);
		}

		// The queued notification answer is sent only when nothing is animating and the last event
		// is a notification chooser.
		if (GlobalStat.scheduledNotificationAnswer != string.Empty && chatController.GetScrollRect ().addingElement == null
			&& chatController.GetLastEventDescription ().StartsWith (AnswerChooser.prefix + (int)AnswerChooser.AnswerType.Notification + ";")) {
			EventManager.SendChooserEvent (GlobalStat.scheduledNotificationAnswer);
			GlobalStat.scheduledNotificationAnswer = string.Empty;
		}
	}

	private IEnumerator PauseFlowRoutine(Coroutine process){
		flow = true;
		
		yield return process;
		
		flow = false;
	}

	private void PresentEvent (DalvovanEventDescriptor gameEvent)
	{
		switch (gameEvent.type) {
			case DalvovanEventDescriptor.Type.Message:
				if(gameEvent.delay > 0)
					GlobalStat.AddFastModeNode(gameEvent.id);
				// StartCoroutine runs PauseFlowRoutine up to its first yield at once, so flow is
				// already true here and Update holds the consequences until the animation
				// finishes.
				StartCoroutine(PauseFlowRoutine(chatController.GetScrollRect().AddAnimated(DalvovanChatController.GetMessageDescription(gameEvent.id, MessageBlock.Type.Default))));
				if(gameEvent.isCheckpoint)
					SaveCheckpoint(gameEvent);
				ScheduleConsequences(gameEvent.links);
				break;

			case DalvovanEventDescriptor.Type.Fail:
				StartCoroutine(PauseFlowRoutine(chatController.GetScrollRect().AddAnimated(DalvovanChatController.GetMessageDescription(gameEvent.id, MessageBlock.Type.Fail))));
				break;

			case DalvovanEventDescriptor.Type.Succes:
				StartCoroutine(PauseFlowRoutine(chatController.GetScrollRect().AddAnimated(DalvovanChatController.GetMessageDescription(gameEvent.id, MessageBlock.Type.Success))));
				break;
				
			case DalvovanEventDescriptor.Type.Action:
				if(gameEvent.delay > 0)
					GlobalStat.AddFastModeNode(gameEvent.id);
				VarAction(gameEvent);
				ScheduleConsequences(gameEvent.links);
				break;
		}
	}

	private void VarAction (DalvovanEventDescriptor varAction){
		// Actions are separated by "@@" and each one has the form name##op##value. Unknown
		// operators are ignored, and the pulse is applied once after all of them.
		string[] allActions = varAction.text.Trim().Split(new string[]{"@@"}, System.StringSplitOptions.RemoveEmptyEntries);
		foreach(string action in allActions){
			string[] actionInfo  = action.Trim().Split(new string[]{"##"}, System.StringSplitOptions.RemoveEmptyEntries);
			string varName = actionInfo[0];
			string operation = actionInfo[1];
			string valSource = actionInfo[2];
			float val = 0;
			bool lit = false;
			if(float.TryParse(valSource, out val))
				lit = true;
			switch(operation){
			case "=" :
				GlobalStat.variables[varName] = lit ? val : GlobalStat.variables[valSource];
				break;
			case "+=" :
				GlobalStat.variables[varName] += lit ? val : GlobalStat.variables[valSource];
				break;
			case "-=" :
				GlobalStat.variables[varName] -= lit ? val : GlobalStat.variables[valSource];
				break;
			}
		}
		ApplyPulse ();
	}

	private void ChooserEventHandler(string chosenId){
		// A choice is ignored while an element is still animating in.
		if(chatController.GetScrollRect().addingElement != null) return;

		// Dropping the pending event keeps an automatic event from firing after the player has
		// chosen.
		scheduledEvent = null;
		chatController.KillCurrentChooser(chosenId);

		DalvovanEventDescriptor gameEvent = GameConfigManager.GetEvent(chosenId);
		if(gameEvent == null){
			Debug.Log("No such id in xml (but that's impossible) " + chosenId);
			return;
		}
		
		ScheduleConsequences (gameEvent.links);
	}

	private IEnumerator InitRoutine(){
		GlobalStat.LoadSettings ();
	
		UIFactory.Init ();
		LocalizationManager.LoadXML ();
		GameConfigManager.LoadXML ();

		chatController = FindObjectOfType<DalvovanChatController> ();
		chatController.Init ();

		LoadProgress ();
		// The chat must be loaded before ApplySchedule, because that reads the last event
		// description.
		yield return StartCoroutine(LoadChatRoutine());

		yield return ApplySchedule ();

		// The first event is scheduled only when neither the checkpoint chat nor the legacy chat
		// exists.
		if (GlobalStat.GetChatString(GlobalStat.checkpointToLoad) == string.Empty && GlobalStat.GetChatString_OBSOLETE() == string.Empty) {
			ScheduleEvent(GameConfigManager.GetFirstEvent ());
		}
		// This is cleared only after every load that reads it has run.
		GlobalStat.checkpointToLoad = string.Empty;

		// This must be set before ApplyPulse, which returns early while it is false.
		GlobalStat.initialized = true;
		if (GlobalStat.variables ["pulse"] > 0)
			ApplyPulse ();

		chatController.GetScrollRect ().HideMask ();
	}

	private void AddBusyMessage(){
		string lastEvent = chatController.GetLastEventDescription ();
		// Descriptions have the form prefix + id + ";" + type, so info[1] is the type. Another
		// service message is not stacked on one already shown.
		if (lastEvent.StartsWith (MessageBlock.prefix)) {
			string[] info = lastEvent.Split (new string[]{";"}, System.StringSplitOptions.RemoveEmptyEntries);
			if (int.Parse (info [1]) == (int)MessageBlock.Type.Service)
				return;
		}
		chatController.GetScrollRect ().AddAnimated(DalvovanChatController.GetMessageDescription(GameConfigManager.GetBusyMessageNode().id, MessageBlock.Type.Service));
	}

	private IEnumerator LoadChatRoutine(){
		string[] chatEventsDescriptions = new string[0];

		//OBSOLETE CHAT LOADING
		string chatString_legacy = GlobalStat.GetChatString_OBSOLETE ();
		if (chatString_legacy.Length > 0) {
			List<string> convertedEvents = new List<string>();
			string[] chat = chatString_legacy.Trim().Split(new string[]{"\n"}, System.StringSplitOptions.RemoveEmptyEntries);
			foreach (string eventString in chat) {
				string[] answers = eventString.Trim().Split(new string[]{ServiceSymbols.delimiter0}, System.StringSplitOptions.RemoveEmptyEntries);		
				// More than one part means an answer line. All parts but the last become options,
				// and the last follows a ";": a, b, c give prefix + "1;:a:b;c".
				if(answers.Length > 1){//Answer
					StringBuilder description = new StringBuilder(AnswerChooser.prefix);
					description.Append(1).Append(";");
					for(int i = 0; i < answers.Length - 1; i++){
						description.Append(":").Append(answers[i]);
					}
					description.Append(";");
					description.Append(answers[answers.Length - 1]);
					convertedEvents.Add(description.ToString());
				} else {//Message
					MessageBlock.Type type = MessageBlock.Type.Default;
					string legacyText = eventString.Trim().Replace(ServiceSymbols.delimiter0, string.Empty);
					// delimiter1 separates the text from a legacy type number.
					if(eventString.Contains(ServiceSymbols.delimiter1)){
						string[] eventStringTemp = eventString.Trim().Replace(ServiceSymbols.delimiter0, string.Empty).Split(new string[]{ServiceSymbols.delimiter1}, System.StringSplitOptions.RemoveEmptyEntries);
						switch ((ChatController.MessageType)int.Parse(eventStringTemp[1])) {
							case ChatController.MessageType.Fail :
								type = MessageBlock.Type.Fail;
								break;
							case ChatController.MessageType.Service :
								type = MessageBlock.Type.Service;
								break;
							case ChatController.MessageType.Success :
								type = MessageBlock.Type.Success;
								break;
						}
						legacyText = eventStringTemp[0];
					}
					// Text is mapped back to its id, and lines with no matching id are dropped.
					string textId = LocalizationManager.GetIdByText(legacyText);
					if(textId != null && textId != string.Empty)
						convertedEvents.Add(DalvovanChatController.GetMessageDescription(textId, type));
				}
			}
			chatEventsDescriptions = convertedEvents.ToArray();
		} else {
		
			string chatString = GlobalStat.GetChatString (GlobalStat.checkpointToLoad).Trim();
			chatEventsDescriptions = chatString.Split(new string[]{"\n"}, System.StringSplitOptions.RemoveEmptyEntries);
		}

		foreach (string description in chatEventsDescriptions)
			chatController.AddDescriptionToPool(description.Trim ());

		yield return chatController.FillScreenFromPool ();
	}

	private void LoadProgress (){
		GlobalStat.LoadProgress (GlobalStat.checkpointToLoad);
		GlobalStat.LoadTempVariables (GlobalStat.checkpointToLoad);
	}

	private void ScheduleSequence(){
		GlobalStat.scheduled = true;

		if (scheduledEvent == null) {
			// Trailing service entries such as the busy message are removed before the last real
			// event is read.
			while (chatController.GetLastEventDescription ().EndsWith (";" + (int)MessageBlock.Type.Service))
				chatController.GetScrollRect ().RemoveLastEvent ();
			string lastEvent = chatController.GetScrollRect ().GetLastEventDescription ();
			if (lastEvent.StartsWith (MessageBlock.prefix)) {
				lastEvent = lastEvent.Substring (MessageBlock.prefix.Length);
				string[] info = lastEvent.Split (new string[]{";"}, System.StringSplitOptions.RemoveEmptyEntries);
				scheduledEvent = GameConfigManager.GetEvent (info [0]);
				if (scheduledEvent == null) {
					Debug.LogError ("No such id in xml (but it's no likely) " + info [0]);
				}
				// The last message is removed and rescheduled, so it is replayed when the schedule
				// is applied.
				chatController.GetScrollRect ().RemoveLastEvent ();
			} else if (lastEvent.StartsWith (AnswerChooser.prefix)) {
				string[] info = lastEvent.Substring (AnswerChooser.prefix.Length).Split (new string[]{";"}, System.StringSplitOptions.RemoveEmptyEntries);
				if (int.Parse (info [0]) == (int)AnswerChooser.AnswerType.Notification) {
					string lastMessage = chatController.GetScrollRect ().GetLastMessageDescription ();
					if (lastMessage != string.Empty) {
						string[] messageInfo = lastMessage.Substring (MessageBlock.prefix.Length).Split (new string[]{";"}, System.StringSplitOptions.RemoveEmptyEntries);
						scheduledEvent = GameConfigManager.GetEvent (messageInfo [0]);
						chatController.GetScrollRect ().RemoveLastEvent ();
						chatController.GetScrollRect ().RemoveLastEvent ();
					}
				}
			}
		}

		if (scheduledEvent != null) {//autoevent in progress
			List<DalvovanEventDescriptor> sequence = new List<DalvovanEventDescriptor> ();
			float totalTime = scheduledEvent.startTime - Time.time;
			scheduledEvent.tempTime = totalTime;
			GlobalStat.ClearTempText ();
			GameConfigManager.GetSequence (scheduledEvent, ref sequence, totalTime, scheduledEvent, false);
			GlobalStat.SaveScheduledSequence (sequence, string.Empty);
			GlobalStat.SaveTempVariables(string.Empty);

			float lastTime = 0;
			float delta = 0;
			List<DalvovanEventDescriptor> answers = new List<DalvovanEventDescriptor> ();
			List<string> messages = new List<string> ();
			List<int> times = new List<int> ();
			
			int firstMessageNum = 0;
			for (int i = 0; i < sequence.Count; i++) {
				DalvovanEventDescriptor sched = sequence [i];
				if (sched.type == DalvovanEventDescriptor.Type.Message) {
					if (lastTime == sched.tempTime)
						delta++;
					else
						delta = 1;

					// This keeps updating until the first answer is seen, so it ends as the index
					// of the last message before the first answer. Example: Message, Message,
					// Answer, Message gives 1.
					if(answers.Count == 0)
						firstMessageNum = messages.Count;

					messages.Add (sched.tempText);
					// Messages that share a tempTime get offsets of 1, 2, 3… seconds so their
					// notifications stay distinct and ordered, and each time is truncated to int.
					// Example: tempTimes 10, 10, 25 give 11, 12, 26.
					times.Add ((int)(sched.tempTime + delta));
					lastTime = sched.tempTime;
				} else if (sched.type == DalvovanEventDescriptor.Type.Answer) {
					answers.Add (sched);
				}
			}

			// On iPhone that message carries up to two answer choices with it, and the loop below
			// skips it so it is not sent twice.
			if(Application.platform == RuntimePlatform.IPhonePlayer && answers.Count > 0 && messages.Count > 0){
				string answer0Id = answers[0].id;
				string answer0Text = answers[0].tempText;
				string answer1Id = answers.Count > 1 ? answers[1].id : string.Empty;
				string answer1Text = answers.Count > 1 ? answers[1].tempText : string.Empty;
				IOSDalvovanNotificationSender.instance.ScheduleLocalNotification (messages[firstMessageNum], times[firstMessageNum], answer0Id, answer0Text, answer1Id, answer1Text);
			}

			for (int i = 0; i < messages.Count; i++) {
				if((Application.platform == RuntimePlatform.IPhonePlayer) && (i == firstMessageNum) && answers.Count > 0){
					continue;
				}
				if (Application.platform == RuntimePlatform.IPhonePlayer)
					IOSDalvovanNotificationSender.instance.ScheduleLocalNotification (messages [i], times [i]);
				else
					SA_Singleton<UM_NotificationController>.Instance.ScheduleLocalNotification ("Maks", messages [i], times [i]);
			}
			
			// The stored time lets ApplyScheduleRoutine work out how much of the sequence has
			// elapsed.
			GlobalStat.SaveSchedulingTime(string.Empty);
		} else {
			GlobalStat.clearScheduledSequence();
		}
		scheduledEvent = null;
	}

	private IEnumerator ApplyScheduleRoutine(){
		// Clearing the flag lets SaveAndSchedule run again on the next pause or quit.
		GlobalStat.scheduled = false;
		GlobalStat.ApplyTempVariables ();

		// Notifications are cancelled because events that are already due are replayed in the chat
		// below.
		SA_Singleton<UM_NotificationController>.Instance.CancelAllLocalNotifications ();
		List<DalvovanEventDescriptor> sequence = GlobalStat.GetScheduledSequence (GlobalStat.checkpointToLoad);
		// With nothing scheduled, play resumes from the links of the last message shown.
		if (sequence.Count == 0) {
			string lastEvent = chatController.GetLastEventDescription ();
			if (lastEvent.StartsWith (MessageBlock.prefix)) {
				lastEvent = lastEvent.Substring (MessageBlock.prefix.Length);
				string[] info = lastEvent.Split (new string[]{";"}, System.StringSplitOptions.RemoveEmptyEntries);
				ScheduleConsequences (GameConfigManager.GetEvent (info [0]).links);
			}
		}

		List<DalvovanEventDescriptor> answers = new List<DalvovanEventDescriptor> ();
		float passedTime = (float)(Utils.GetTime () - GlobalStat.GetSchedulingTime(GlobalStat.checkpointToLoad));
		// Due events are replayed in order. Answers are collected and shown together afterwards.
		while (sequence.Count > 0 && sequence[0].startTime <= passedTime) {
			DalvovanEventDescriptor gameEvent = sequence [0];
			sequence.RemoveAt (0);

			switch (gameEvent.type) {
				case DalvovanEventDescriptor.Type.Answer:
					answers.Add (gameEvent);
					break;

				case DalvovanEventDescriptor.Type.Message:
					if(gameEvent.delay > 0)
						GlobalStat.AddFastModeNode(gameEvent.id);
					yield return chatController.AddChatMessage (gameEvent.id, MessageBlock.Type.Default);
					if (gameEvent.isCheckpoint)
						SaveCheckpoint (gameEvent);
					break;
					
				case DalvovanEventDescriptor.Type.Fail:
					yield return chatController.AddChatMessage (gameEvent.id, MessageBlock.Type.Fail);
					// A fail resets the pulse to zero.
					GlobalStat.variables ["pulse"] = 0;
					ApplyPulse ();
					break;
					
				case DalvovanEventDescriptor.Type.Succes:
					yield return chatController.AddChatMessage (gameEvent.id, MessageBlock.Type.Success);
					break;
					
				case DalvovanEventDescriptor.Type.Action:
					if(gameEvent.delay > 0)
						GlobalStat.AddFastModeNode(gameEvent.id);
					VarAction (gameEvent);
					break;
			}
		}
		yield return null;

		if (answers.Count > 0)
			PresentChooser (answers);

		// Only the first waiting non-answer event is scheduled, with its remaining delay.
		if (sequence.Count > 0) {
			foreach(DalvovanEventDescriptor waitingEvent in sequence)
				if(waitingEvent.type == DalvovanEventDescriptor.Type.Message || waitingEvent.type == DalvovanEventDescriptor.Type.Fail || waitingEvent.type == DalvovanEventDescriptor.Type.Succes || waitingEvent.type == DalvovanEventDescriptor.Type.Action){
					ScheduleEvent (waitingEvent, waitingEvent.startTime - passedTime);
					break;
			}
		}
	}

	private Coroutine ApplySchedule(){
		return StartCoroutine (ApplyScheduleRoutine ());
	}

	private void SaveCheckpoint(DalvovanEventDescriptor checkpoint){
		if (GlobalStat.SaveCheckpoint (checkpoint.id))
			GlobalStat.SaveChat(chatController.GetChatDescription(), checkpoint.id);
	}

	private void LoadCheckpointHandler(string checkpointId){
		GlobalStat.SaveProgress ();
		// GlobalStat is static, so the checkpoint id survives the reload and is read by
		// InitRoutine.
		GlobalStat.checkpointToLoad = checkpointId;
		Application.LoadLevel (Application.loadedLevel);
	}

	private void ChangeLaguageHandler(SystemLanguage language){
		if (GlobalStat.language == language)	return;

		GlobalStat.language = language;
		GlobalStat.SaveSettings ();
		// Progress and notifications are saved before the reload, which re-creates the chat.
		SaveAndSchedule ();
		Application.LoadLevel (Application.loadedLevel);
	}

	private void OnEnable(){
		EventManager.ChooserEvent += ChooserEventHandler;
		EventManager.ChangeLanguageEvent += ChangeLaguageHandler;
		EventManager.LoadCheckpointEvent += LoadCheckpointHandler;
	}

	private void OnDisable(){
		EventManager.ChooserEvent -= ChooserEventHandler;
		EventManager.ChangeLanguageEvent -= ChangeLaguageHandler;
		EventManager.LoadCheckpointEvent -= LoadCheckpointHandler;
	}

	private void Start(){
		GlobalStat.initialized = false;
		StartCoroutine (InitRoutine ());
	}

    public HeartMonitorEffect heartMonitorEffect;
    private void OnApplicationPause(bool pause){
		if (!GlobalStat.initialized)	return;
		
		if (pause) {
			Debug.Log("SHEDULING SEQUENCE FROM PAUSE");
			SaveAndSchedule();
		} else {
			// Reloading the scene runs InitRoutine, which applies the schedule from the time spent
			// away.
			Application.LoadLevel(Application.loadedLevel);
		}
	}

	private void OnApplicationQuit(){
		SaveAndSchedule ();

	}

	private void SaveAndSchedule(){
		// The flag keeps a pause followed by a quit from scheduling twice.
		if (GlobalStat.scheduled)	return;

		Debug.Log ("SHEDULING SEQUENCE FROM QUIT");
		// ScheduleSequence removes trailing events from the chat, so it must run before the chat
		// is saved.
		ScheduleSequence ();
		GlobalStat.SaveProgress ();
		GlobalStat.SaveChat(chatController.GetChatDescription(), string.Empty);
		PlayerPrefs.Save();
	}

	public void ScheduleNotificationAnswer(string message){
		GlobalStat.scheduledNotificationAnswer = message;
	}
	
	private void ApplyPulse(){
		// This does nothing before initialization. InitRoutine calls it once initialized is true.
		if (heartMonitorEffect == null || !GlobalStat.initialized)	return;
		if (GlobalStat.variables.ContainsKey ("pulse"))
			heartMonitorEffect.SetFrequency (GlobalStat.variables ["pulse"]);
	}
}
