/*
 * Runs a chat-driven story by walking a graph of event descriptors, where each event's links lead
 * to messages, variable actions, conditions, fail or success endings, and sets of answers for the
 * player. On start, InitRoutine loads the configs and the saved chat, then either starts the first
 * event or replays what is pending. Chat output goes through a first-in, first-out queue of
 * coroutines (chatRoutines) with a matching id list (eventsQueue), and ChatRoutine runs them one
 * at a time. At most one event waits in scheduledEvent, and Update fires it once its startTime
 * passes or fast mode is on. On pause or quit, ScheduleSequence saves the pending sequence, the
 * variables and the chooser, and schedules local notifications. On resume, ApplySchedule replays
 * what fell due while away and reschedules the rest.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;
using System.Xml;

/// <summary>
/// Main game controller
/// </summary>
public class GameController : MonoBehaviour
{
	#region Privates

	/// <summary>
	/// Reference to chat controller
	/// </summary>
	ChatController chatController = null;

	/// <summary>
	/// Идет ли сейчас обработка очереди событий чата
	/// </summary>
	private bool chatFlow = false;

	/// <summary>
	/// Очередь корутин, которые выполняет chatRoutine
	/// </summary>
	private List<IEnumerator> chatRoutines = null;

	/// <summary>
	/// Хранит список basename выполняемых событий
	/// </summary>
	private List<string> eventsQueue = null;

	/// <summary>
	/// Текущее запланированное событие
	/// </summary>
	private DalvovanEventDescriptor scheduledEvent = null;

	/// <summary>
	/// Текущий выбор
	/// </summary>
	private List<DalvovanEventDescriptor> currentChooser = null;

	/// <summary>
	/// Gets the "pulse" variable as its frequency in ApplyPulse; when it is null, ApplyPulse does
	/// nothing.
	/// </summary>
	public HeartMonitorEffect heartMonitorEffect = null;
    #endregion

	#region Unity

	/// <summary>
	/// Обрабатывает все технические процедуры перед началом инициализации
	/// </summary>
	void Awake ()
	{
		// Settings load in Awake so they are in place before Start on this object reads any saved
		// state.
		GlobalStat.LoadSettings();
	}

	/// <summary>
	/// Запускает всю рутину
	/// </summary>
	void Start ()
	{
		GlobalStat.LoadDalvovanLog();
        // Stays false until InitRoutine finishes; ApplyPulse, OnApplicationPause and SplashRoutine
        // all wait on it.
        GlobalStat.initialized = false;
		StartCoroutine(InitRoutine());
	}

	/// <summary>
	/// Опрашивает, не пора ли показывать запланированное событие
	/// </summary>
	void Update()
	{
		if (scheduledEvent != null) 
		{
			bool needToFire = false;

			// In fast mode the pending event fires on the next frame, whatever its startTime.
			if(Time.time >= scheduledEvent.startTime || GlobalStat.fastMode == true)
			{
				needToFire = true;
			}
			if(needToFire == true)
			{
				// The field is cleared before PresentEvent because PresentEvent may schedule a
				// follow-up through MakeConsequences, and clearing it afterwards would drop that
				// new event.
				DalvovanEventDescriptor ev = scheduledEvent;
				scheduledEvent = null;
				PresentEvent(ev);
			}
		}

		// An answer that came from a notification is held until a chooser is on screen, then sent
		// as an ordinary chooser event and cleared so it fires only once.
		if(GlobalStat.scheduledNotificationAnswer != string.Empty)
		{
			if(currentChooser != null)
			{
				EventManager.SendChooserEvent(GlobalStat.scheduledNotificationAnswer);
				GlobalStat.scheduledNotificationAnswer = string.Empty;
			}
		}
	}

    private void OnEnable ()
    {
        // Pairs with the unsubscriptions in OnDisable, so a disabled controller gets no choices or
        // checkpoint loads.
        EventManager.ChooserEvent += ChooserEventHandler;
        EventManager.LoadCheckpointEvent += LoadCheckpointHandler;
    }

	private void OnDisable ()
	{
		EventManager.ChooserEvent -= ChooserEventHandler;
		EventManager.LoadCheckpointEvent -= LoadCheckpointHandler;
	}

	#endregion

	#region Routines

	/// <summary>
	/// Загружает конфиги и историю чата, при новой игре запускает первое событие
	/// </summary>
	IEnumerator InitRoutine ()
	{
		// The queues are created here, not at declaration, so chat routines can only be queued
		// after InitRoutine has begun.
		chatRoutines = new List<IEnumerator>();
		eventsQueue = new List<string>();
        chatController = FindObjectOfType<ChatController>();

		LocalizationManager.LoadXML();
		GameConfigManager.LoadXML();

        // Together with the wait below, this keeps loading on screen for at least one second: a
        // 0.3 s load waits 0.7 s more, and a 1.5 s load clamps to 0.
        float startLoadingTime = Time.time;

        //load events
        yield return StartCoroutine(LoadChatRoutine());

        float loadingDelta = Time.time - startLoadingTime;
        float minloadingTime = 1.0f;
        yield return new WaitForSeconds(Mathf.Clamp(minloadingTime - loadingDelta, 0.0f, minloadingTime));

        //если игра новая, то запускаем первое событие
        if (GlobalStat.GetChatString_OBSOLETE() == string.Empty) {
            // An empty chat history means a new game; the first event is routed by type the same
            // way MakeConsequences routes linked events.
            List<DalvovanEventDescriptor> answers = new List<DalvovanEventDescriptor> ();
            DalvovanEventDescriptor firstEvent = GameConfigManager.GetFirstEvent();

            // Pulse is reset to 100 only if the config defines that variable.
            if (GlobalStat.variables.ContainsKey("pulse")) {
                GlobalStat.variables["pulse"] = 100f;
            }

            switch (firstEvent.type) {
            case DalvovanEventDescriptor.Type.Answer:
                answers.Add(firstEvent);
                break;
            case DalvovanEventDescriptor.Type.Message:
            case DalvovanEventDescriptor.Type.Action:
            case DalvovanEventDescriptor.Type.Fail:
            case DalvovanEventDescriptor.Type.Succes:
                ScheduleEvent(firstEvent);
                break;
            case DalvovanEventDescriptor.Type.Condition:
                CheckCondition(firstEvent);
                break;
            }

            if (answers.Count > 0) {
                PresentChooser(answers);
            }
        }

        // Runs for both new and continued games, so a chooser saved at the last pause comes back.
        RestoreChooser();
                      
        // Set before ApplyPulse, because ApplyPulse returns early while initialized is false.
        GlobalStat.initialized = true;
        ApplyPulse();
    }

	/// <summary>
	/// Handls the load checkpoint event.
	/// </summary>
	/// <param name="checkpointId">Checkpoint identifier.</param>
	void LoadCheckpointHandler (string checkpointId)
	{
		// Saves progress, then stores the checkpoint id that LoadChatRoutine reads after the scene
		// reloads; the saved chooser is cleared so it is not restored over the checkpoint.
		GlobalStat.SaveProgress();
		GlobalStat.checkpointToLoad = checkpointId;
		GlobalStat.ClearCurrentChooser();
		Application.LoadLevel(Application.loadedLevel);
	}

	/// <summary>
	/// Вызывается при выбре чего-либо игроком
	/// </summary>
	/// <param name="choosenId">Выбор</param>
	void ChooserEventHandler (string choosenId)
	{
		// A choice that arrives while no chooser is shown, such as a repeated event, is ignored.
		if (currentChooser == null) 
		{
			return;
		} 
		else 
		{
			// Making a choice cancels any pending event, because the choice's links decide what
			// comes next.
			scheduledEvent = null;
			DalvovanEventDescriptor choosenEvent = GameConfigManager.GetEvent(choosenId);
			// Must come before MakeConsequences: it nulls currentChooser, and MakeConsequences may
			// present a new chooser that would otherwise be nulled right away.
			KillCurrentChooser(choosenId);
			MakeConsequences(choosenEvent.links);
		}
	}

	/// <summary>
	/// Обрабатывает последствия события.
	/// </summary>
	/// <param name="links">Последствия.</param>
	void MakeConsequences (List<string> links)
	{
		// Links resolve to descriptors. Answers are gathered and shown as one chooser before the
		// other events are scheduled, so AddBusyMessage sees the open chooser. For links [msgA,
		// ans1, ans2], the ans1/ans2 chooser is queued first, then msgA is scheduled.
		List<DalvovanEventDescriptor> answers = new List<DalvovanEventDescriptor>();
		List<DalvovanEventDescriptor> events = new List<DalvovanEventDescriptor>();

		foreach (string link in links) {
			events.Add(GameConfigManager.GetEvent(link));
		}

		foreach (DalvovanEventDescriptor gameEvent in events)	{
			if (gameEvent.type == DalvovanEventDescriptor.Type.Answer) {
				answers.Add(gameEvent);
			}
		}

		if (answers.Count > 0) 
		{
			PresentChooser(answers);
		}

		// scheduledEvent holds a single event, so each ScheduleEvent call replaces the last one;
		// of several non-answer links, only the last remains pending. Conditions are evaluated at
		// once and recurse into MakeConsequences.
		foreach (DalvovanEventDescriptor gameEvent in events) {
			switch (gameEvent.type) {
			case DalvovanEventDescriptor.Type.Message:
			case DalvovanEventDescriptor.Type.Action:
			case DalvovanEventDescriptor.Type.Fail:
			case DalvovanEventDescriptor.Type.Succes:
				ScheduleEvent(gameEvent);
				break;
			case DalvovanEventDescriptor.Type.Condition:
				CheckCondition(gameEvent);
				break;
			}
		}
	}

	#endregion

	#region Chat Routines

	/// <summary>
	/// The routine and its id are appended together so both lists stay index-aligned. A new
	/// ChatRoutine starts only when none is running; a running one picks up the new item in its
	/// loop.
	/// </summary>
	void AddChatRoutine (IEnumerator routine, string eventId) 
	{
		chatRoutines.Add(routine);
		eventsQueue.Add(eventId);

		if (chatFlow == false)
		{
			StartCoroutine(ChatRoutine());
		}
	}

	/// <summary>
	/// Обрабатывает по очереди события в чате.
	/// </summary>
	IEnumerator ChatRoutine ()
	{
		// The head item is removed before it runs, so eventsQueue lists only routines that have
		// not started yet; ScheduleCurrentRoutines and SkipRoutines rely on that.
		chatFlow = true;

		while (chatRoutines.Count > 0) {
			IEnumerator nextEvent = chatRoutines[0];
			chatRoutines.RemoveAt(0);
			eventsQueue.RemoveAt(0);
			yield return StartCoroutine(nextEvent);
		}

		chatFlow = false;
	}

	#endregion

	#region Mechanics

	/// <summary>
	/// Обрабатывает смерть текущего выбора
	/// </summary>
	/// <param name="chosenId">Сделанный игроком выбор</param>
	void KillCurrentChooser (string chosenId)
	{
		// After queuing the chat removal, the offered ids and the chosen id are registered as one
		// entry: options [a, b] with b chosen gives ["a", "b", "b"].
		AddChatRoutine(chatController.KillCurrentChooser(chosenId), "killChooser");
	    //регистрируем событие в глобальном массеве
	    string[] names = new string[currentChooser.Count + 1];

	    for (int i = 0; i < currentChooser.Count; i++) {
	        names[i] = currentChooser[i].id;
	        
	    }
	    names[names.Length - 1] = chosenId;

	    GlobalStat.RegisterEvent(names);

	    currentChooser = null;
	}

    /// <summary>
    /// Handles displaying event to player.
    /// </summary>
    /// <param name="gameEvent">The event to present</param>
    void PresentEvent (DalvovanEventDescriptor gameEvent)
    {
        // Message shows text, registers it, saves a checkpoint if flagged and follows its links.
        // Fail and Success show a styled message, hide the typing animation and follow no links.
        // Fail also sets pulse to 0. Action changes variables and follows links. Each text event
        // resets characterBusy, so a later delayed event can show the busy message again.
        switch (gameEvent.type) {
        case DalvovanEventDescriptor.Type.Message:
            if (gameEvent.delay > 0)
                GlobalStat.AddFastModeNode(gameEvent.id);

            GlobalStat.characterBusy = false;
            AddChatRoutine (chatController.ChatMessageRoutine (gameEvent.text, ChatController.MessageType.Default), gameEvent.id);
            GlobalStat.RegisterEvent (new string[]{ gameEvent.text });
            if (gameEvent.isCheckpoint) {
                SaveCheckpoint (gameEvent);
            }

            MakeConsequences (gameEvent.links);
            break;
        case DalvovanEventDescriptor.Type.Fail:
            GlobalStat.characterBusy = false;
            AddChatRoutine (chatController.ChatMessageRoutine (gameEvent.text, ChatController.MessageType.Fail), gameEvent.id);
            AddChatRoutine (chatController.TypingAnimationHideRoutine (), "hideTypingAnimation");
            GlobalStat.RegisterEvent (gameEvent.text, ChatController.MessageType.Fail);
            if (GlobalStat.variables.ContainsKey ("pulse")) {
                GlobalStat.variables ["pulse"] = 0f;
            }
            ApplyPulse ();
            break;
        case DalvovanEventDescriptor.Type.Succes:
            GlobalStat.characterBusy = false;
            AddChatRoutine (chatController.ChatMessageRoutine (gameEvent.text, ChatController.MessageType.Success), gameEvent.id);
            AddChatRoutine (chatController.TypingAnimationHideRoutine (), "hideTypingAnimation");
            GlobalStat.RegisterEvent (gameEvent.text, ChatController.MessageType.Success);
            break;
        case DalvovanEventDescriptor.Type.Action:
            if (gameEvent.delay > 0)
                GlobalStat.AddFastModeNode (gameEvent.id);

            VarAction (gameEvent);
            MakeConsequences (gameEvent.links);
            ApplyPulse ();
            break;
        }
    }

	/// <summary>
	/// Представляет игроку выбор.
	/// </summary>
	/// <param name="answers">Список вариантов ответов</param>
	void PresentChooser (List<DalvovanEventDescriptor> answers)
	{
		// The queue key is each answer id followed by delimiter0, for example "a&&&b&&&". The key
		// readers split it back and treat more than one part as a chooser, so a one-answer chooser
		// reads like a single message id.
		StringBuilder ids = new StringBuilder();

		foreach (DalvovanEventDescriptor answer in answers) {
			ids.Append(answer.id).Append(ServiceSymbols.delimiter0);
		}

		AddChatRoutine(chatController.MakeChooserRoutine(answers), ids.ToString());

		// Stays current until KillCurrentChooser nulls it after a choice.
		currentChooser = answers;
	}

	/// <summary>
	/// Запланирует наступление события в игре
	/// </summary>
	/// <param name="gameEvent">Событие для показа.</param>
	private void ScheduleEvent (DalvovanEventDescriptor gameEvent, float delay, bool freshSchedule = false)
	{
		// Overwrites any pending event and writes startTime on the descriptor itself, in Time.time
		// seconds. The single-argument overload passes freshSchedule as false because it adds the
		// busy message itself.
		scheduledEvent = gameEvent;
		scheduledEvent.startTime = Time.time + delay;

		//если это новое расписание, а не проинициализированное с сохранения, то уведомим о том, что приходит сообщение
		if (freshSchedule && delay > 0) {
			AddBusyMessage();
		}
	}

	/// <summary>
	/// Добавляет сообщение о том, что герой пишет
	/// </summary>
	private void AddBusyMessage ()
	{
		// Shown only when the character is not already busy and no chooser is open; setting
		// characterBusy means a run of delayed events produces one busy message until a text event
		// resets it.
		if (GlobalStat.characterBusy == false && currentChooser == null) 
		{
			AddChatRoutine(chatController.ChatMessageRoutine(GameConfigManager.GetBusyMessageNode().text, ChatController.MessageType.Service), GameConfigManager.GetBusyMessageNode().id);
			AddChatRoutine(chatController.TypingAnimationHideRoutine(), "hideTypingAnimation");

			GlobalStat.RegisterEvent(GameConfigManager.GetBusyMessageNode().text, ChatController.MessageType.Service);
			GlobalStat.characterBusy = true;
		}
	}

	/// <summary>
	/// Saves the checkpoint.
	/// </summary>
	/// <param name="checkpoint">Checkpoint.</param>
	private void SaveCheckpoint (DalvovanEventDescriptor checkpoint)
	{
		// Saves a one-entry sequence with tempTime 0 under the checkpoint id; LoadChatRoutine
		// later reads entry 0 and follows its links.
		GlobalStat.SaveCheckpoint(checkpoint.id);
		List<DalvovanEventDescriptor> sequence = new List<DalvovanEventDescriptor>();
		checkpoint.tempTime = 0.0f;
		sequence.Add(checkpoint);
		GlobalStat.SaveScheduledSequence(sequence, checkpoint.id);
	}

	private void ScheduleEvent(DalvovanEventDescriptor gameEvent)
	{
		// A positive delay first adds the busy message, then schedules at Time.time + delay: delay
		// 5 at time 100 gives startTime 105.
		if(gameEvent.delay > 0)
			AddBusyMessage();

		ScheduleEvent(gameEvent, gameEvent.delay);
	}

	/// <summary>
	/// Сохраняем игровую последовательность
	/// </summary>
	void ScheduleSequence ()
	{
		// Marks the sequence as saved so OnApplicationQuit does not save again after a pause;
		// ApplySchedule clears the mark.
		GlobalStat.scheduled = true;

		//обработаем запланированное максом событие, если оно есть
		if (scheduledEvent != null) 
		{
			//посчитаем время до события (в текущей реальности)
			List<DalvovanEventDescriptor> sequence = new List<DalvovanEventDescriptor>();
			// Time left until the pending event, for example startTime 105 at time 102 gives 3 s;
			// GetSequence expands the chain from there.
			float delay = scheduledEvent.startTime - Time.time;
			scheduledEvent.tempTime = delay;//нужно будет только для локальных нотификаций
			GlobalStat.ClearTempText();
			GameConfigManager.GetSequence(scheduledEvent, ref sequence, delay, scheduledEvent, false);
			//сохраним последовательность в ПП
			GlobalStat.SaveScheduledSequence(sequence);
			//сохраним переменные
			GlobalStat.SaveTempVariables();



			#region NOTIFICATIONCODEBASE
			//когда мы закроем игру, нужно отправить все сообщения из sequence в уведомления
			float deltaTime = 0.0f;
			// Messages that share a tempTime get 1, 2, 3... seconds added so their notifications
			// keep their order: tempTimes 3, 3, 7 become delays 4, 5, 8.
			float deltaIterator = 0.0f;
			List<DalvovanEventDescriptor> answers = new List<DalvovanEventDescriptor>();
			List<string> texts = new List<string>();
			List<int> delays = new List<int>();
            int firstNonAnswerNodeIterator = 0;
			foreach(DalvovanEventDescriptor ev in sequence)
			{
				if(ev.type == DalvovanEventDescriptor.Type.Message)
				{
					if(deltaTime == ev.tempTime)
						deltaIterator += 1;
					else
						deltaIterator = 1;

                    // While no answer has been seen, this tracks the index of the latest message,
                    // so it ends at the last message before the first answer.
                    if (answers.Count == 0) {
                        firstNonAnswerNodeIterator = texts.Count;
                    }

					texts.Add(ev.tempText);
					// The cast truncates to whole seconds.
					delays.Add((int)(ev.tempTime + deltaIterator));
					deltaTime = ev.tempTime;
				}
				else if(ev.type == DalvovanEventDescriptor.Type.Answer)
				{
					answers.Add(ev);
				}
			}


			// On iOS the message before the answers is sent with up to two answers attached, and
			// the loop below skips it so it is not sent twice; on other platforms every message
			// becomes a plain notification.
			if (Application.platform == RuntimePlatform.IPhonePlayer)//уведомлялка для ios
			{
				if(answers.Count > 0 && texts.Count > 0)
				{
                    string answer0Id = answers[0].id;
                    string answer0Text = answers[0].tempText;
                    string answer1Id = answers.Count > 1 ? answers[1].id : string.Empty;
                    string answer1Text = answers.Count > 1 ? answers[1].tempText : string.Empty;

                    IOSDalvovanNotificationSender.instance.ScheduleLocalNotification(texts[firstNonAnswerNodeIterator], delays[firstNonAnswerNodeIterator], answer0Id, answer0Text, answer1Id, answer1Text);
				}

                for (int i = 0; i < texts.Count; i++) {
                    if (i == firstNonAnswerNodeIterator && answers.Count > 0) {
                        continue;
                    }

                    IOSDalvovanNotificationSender.instance.ScheduleLocalNotification(texts[i], delays[i]);
                }
			}
			else
			{
				for(int i=0; i < texts.Count; i++)
                {
					UM_NotificationController.Instance.ScheduleLocalNotification("Maks", texts[i], delays[i]);

				}
			}

			//запишем UTC время планирования последовательности
			GlobalStat.SaveSchedulingTime();

			#endregion
		}
		else
		{
			// Nothing is pending, so any earlier saved sequence is cleared.
			GlobalStat.clearScheduledSequence();
		}

		//сохраняем очередь запланированных обработок
		ScheduleCurrentRoutines();

		if (currentChooser != null)
        {
			GlobalStat.SaveCurrentChooser(currentChooser);
		}
		else 
        {
			GlobalStat.ClearCurrentChooser();
		}

		// The pending event now lives in saved state, and ApplySchedule rebuilds it on resume.
		scheduledEvent = null;
	}

	/// <summary>
	/// Восстанавливает последовательность событий в чате
	/// </summary>
	void ApplySchedule ()
	{
		// Clears the saved mark, restores the variables and cancels the notifications, because due
		// events are now replayed in the chat itself.
		GlobalStat.scheduled = false;

		GlobalStat.ApplyTempVariables();

		UM_NotificationController.Instance.CancelAllLocalNotifications();

		List<DalvovanEventDescriptor> sequence = GlobalStat.GetScheduledSequence(GlobalStat.checkpointToLoad);

		List<DalvovanEventDescriptor> answers = new List<DalvovanEventDescriptor>();

		// Time since the sequence was saved, from Utils.GetTime minus the saved scheduling time;
		// it is compared with each entry's startTime.
		float fastModeDelta = (float)(Utils.GetTime() - GlobalStat.GetSchedulingTime(GlobalStat.checkpointToLoad));

		// Due entries are replayed instantly, with no animation, until the first one not yet due,
		// which assumes the sequence is in time order. With 10 s elapsed and entries at 3, 8 and
		// 15, the first two replay and the third is rescheduled 5 s out.
		while (sequence.Count > 0 && sequence[0].startTime <= fastModeDelta)
		{
			DalvovanEventDescriptor gameEvent = sequence[0];
			sequence.RemoveAt(0);

			switch (gameEvent.type) 
			{
			// Answers are collected and shown together as one chooser after the loop.
			case DalvovanEventDescriptor.Type.Answer:
				GlobalStat.characterBusy = false;
				answers.Add(gameEvent);
				break;
			case DalvovanEventDescriptor.Type.Message:
                if (gameEvent.delay > 0)
                    GlobalStat.AddFastModeNode(gameEvent.id);

				GlobalStat.characterBusy = false;
				chatController.AddChatMessage(gameEvent.tempText);
				GlobalStat.RegisterEvent(new string[]{ gameEvent.text });
				if(gameEvent.isCheckpoint) {
					SaveCheckpoint(gameEvent);
				}
				break;
			case DalvovanEventDescriptor.Type.Fail:
				GlobalStat.characterBusy = false;
				chatController.AddChatMessage(gameEvent.text, ChatController.MessageType.Fail);
				GlobalStat.RegisterEvent(gameEvent.text, ChatController.MessageType.Fail);
				// Unlike PresentEvent, this writes pulse without checking that the key exists.
				GlobalStat.variables["pulse"] = 0;

				break;
			case DalvovanEventDescriptor.Type.Succes:
				GlobalStat.characterBusy = false;
				chatController.AddChatMessage(gameEvent.text, ChatController.MessageType.Success);
				GlobalStat.RegisterEvent(gameEvent.text, ChatController.MessageType.Success);

				break;
			case DalvovanEventDescriptor.Type.Action:
                if (gameEvent.delay > 0)
                    GlobalStat.AddFastModeNode(gameEvent.id);

				VarAction(gameEvent);
				break;
			}
		}

		if (answers.Count > 0) 
		{
			PresentChooser(answers);
		}

		// Only the first remaining non-answer event is rescheduled, for its remaining time. The
		// third argument is true here, so a positive delay shows the busy message. Events after it
		// are reached again through links.
		if (sequence.Count > 0)
        {
			foreach (DalvovanEventDescriptor gameEvent in sequence)
            {
				if (gameEvent.type == DalvovanEventDescriptor.Type.Message ||
					gameEvent.type == DalvovanEventDescriptor.Type.Fail ||
					gameEvent.type == DalvovanEventDescriptor.Type.Succes ||
					gameEvent.type == DalvovanEventDescriptor.Type.Action)
                {
                    ScheduleEvent(gameEvent, gameEvent.startTime - fastModeDelta, sequence.Count > 0);

					AddChatRoutine(chatController.UpdateChatFlowRoutine(), "updateChatFlow");
					break;
				}
			}
		}


        ApplyPulse();
    }
		
	/// <summary>
	/// Восстанавливает список событий, прошедших с момента сохранения игры.
	/// </summary>
	void RestoreChooser ()
	{
		// Shows the chooser saved at the last pause, if there was one.
		List<DalvovanEventDescriptor> answers = GlobalStat.LoadCurrentChooser();

		if (answers.Count > 0) 
		{
			PresentChooser(answers);
		}
	}

    /// <summary>
    /// Загружает всю историю игры в чат сразу.
    /// </summary>
    void LoadChat ()
    {
        // Does the same steps as LoadChatRoutine within a single frame, without yielding between
        // history lines.
        GlobalStat.LoadProgress(GlobalStat.checkpointToLoad);
        GlobalStat.LoadTempVariables(GlobalStat.checkpointToLoad);
        string[] history = GlobalStat.GetChatString_OBSOLETE().Trim().Split(new string[] { "\n" }, System.StringSplitOptions.RemoveEmptyEntries);

        foreach (string chatEvent in history) {
            chatController.AddDeadChatEvent(chatEvent);
        }

        if (GlobalStat.checkpointToLoad != string.Empty) {
            List<DalvovanEventDescriptor> sequence = GlobalStat.GetScheduledSequence(GlobalStat.checkpointToLoad);
            MakeConsequences(sequence[0].links);
        }
        else {
            ApplySchedule();
        }

        GlobalStat.checkpointToLoad = string.Empty;
    }

	/// <summary>
	/// Загружает всю историю игры в чат
	/// </summary>
	IEnumerator LoadChatRoutine ()
	{
		// Loads progress and variables for checkpointToLoad. The history is split on newlines with
		// empty lines dropped.
		GlobalStat.LoadProgress(GlobalStat.checkpointToLoad);
		GlobalStat.LoadTempVariables(GlobalStat.checkpointToLoad);
		string[] chatString = GlobalStat.GetChatString_OBSOLETE().Trim().Split(new string[]{"\n"}, System.StringSplitOptions.RemoveEmptyEntries);

		int i = 0;

		foreach (string chatEvent in chatString) {
			chatController.AddDeadChatEvent(chatEvent);

			// i reaches 11 on the twelfth entry, so the loop yields a frame and refreshes the chat
			// after every 12 entries.
			if(i > 10) {
				yield return null;
				chatController.UpdateChatFlow();
				i = 0;
			}
			else {
				i++;
			}
		}

		// For a checkpoint load, play continues from the links of the checkpoint's single saved
		// entry; otherwise the saved schedule is replayed.
		if (GlobalStat.checkpointToLoad != string.Empty) 
		{
			List<DalvovanEventDescriptor> sequence = GlobalStat.GetScheduledSequence(GlobalStat.checkpointToLoad);
			MakeConsequences(sequence[0].links);
		}
		else 
		{
			Debug.Log("APPLYING SCHEDULE ON START");
			ApplySchedule();
		}

		// Cleared so later loads take the normal path.
		GlobalStat.checkpointToLoad = string.Empty;
	}

	#region chatreloading

	/// <summary>
	/// Orders descriptors by tempTime, ascending, for List.Sort; equal times compare as 0.
	/// </summary>
	private class EventTempTimeComparer : IComparer<DalvovanEventDescriptor>
	{
		public int Compare(DalvovanEventDescriptor first, DalvovanEventDescriptor second) 
		{
			if (first.tempTime > second.tempTime) 
			{
				return 1;
			}
			if (first.tempTime < second.tempTime) 
			{
				return -1;
			}
			return 0;
		}
	}

	/// <summary>
	/// Сравнитель для сортировки
	/// </summary>
	private class EventStartTimeComparer : IComparer<DalvovanEventDescriptor>
	{
		/// <summary>
		/// Same ordering as above, but by startTime.
		/// </summary>
		public int Compare(DalvovanEventDescriptor first, DalvovanEventDescriptor second) 
		{
			if (first.startTime > second.startTime) 
			{
				return 1;
			}
			if (first.startTime < second.startTime) 
			{
				return -1;
			}
			return 0;
		}
	}

	#endregion

	/// <summary>
	/// Проверяет условие и определяет, куда идти дальше.
	/// </summary>
	/// <param name="condition">Условие.</param>
	void CheckCondition (DalvovanEventDescriptor condition)
	{
		// Text has the form "name##op##value", for example "pulse##<##50", which tests
		// variables["pulse"] < 50. A second part that does not parse as a float is read as a
		// variable name. Single.TryParse uses the current culture's number format.
		string[] itemComponents = condition.text.Trim().Split(new string[]{"##"}, System.StringSplitOptions.RemoveEmptyEntries);
		string firstComponent = itemComponents[0];
		string op = itemComponents[1];
		string secondComponent = itemComponents[2];

		float secondNumber = 0.0f;
		bool secondComponentIsNumber = false;

		if (Single.TryParse(secondComponent, out secondNumber) == true) {
			secondComponentIsNumber = true;
		}

		bool conditionIsTrue = false;

		switch (op) {
		case "==":
			conditionIsTrue = GlobalStat.variables[firstComponent] == 
				(secondComponentIsNumber ? secondNumber : GlobalStat.variables[secondComponent]);
			break;
		case "<":
		// The escaped forms "&lt;" and "&gt;" are accepted alongside the plain operators.
		case "&lt;":
			conditionIsTrue = GlobalStat.variables[firstComponent] < 
				(secondComponentIsNumber ? secondNumber : GlobalStat.variables[secondComponent]);
			break;
		case ">":
		case "&gt;":
			conditionIsTrue = GlobalStat.variables[firstComponent] > 
				(secondComponentIsNumber ? secondNumber : GlobalStat.variables[secondComponent]);
			break;
		case ">=":
			conditionIsTrue = GlobalStat.variables[firstComponent] >= 
				(secondComponentIsNumber ? secondNumber : GlobalStat.variables[secondComponent]);
			break;
		case "<=":
			conditionIsTrue = GlobalStat.variables[firstComponent] <= 
				(secondComponentIsNumber ? secondNumber : GlobalStat.variables[secondComponent]);
			break;
		}
			
		// An unknown operator leaves the result false, so falseLinks are followed.
		MakeConsequences(conditionIsTrue == true ? condition.links : condition.falseLinks);
	}

	/// <summary>
	/// Выполняет действие с переменной
	/// </summary>
	/// <param name="varAction">Action descriptor.</param>
	void VarAction (DalvovanEventDescriptor varAction)
	{
		// Actions are separated by "@@", each as "name##op##value", for example
		// "pulse##-=##10@@trust##=##3". Only =, += and -= do anything; an action with fewer than
		// three parts throws IndexOutOfRangeException.
		string[] actions = varAction.text.Trim().Split(new string[]{"@@"}, System.StringSplitOptions.RemoveEmptyEntries);

		foreach (string action in actions) {
			string[] itemComponents = action.Trim().Split(new string[]{"##"}, System.StringSplitOptions.RemoveEmptyEntries);
			string firstComponent = itemComponents[0];
			string op = itemComponents[1];
			string secondComponent = itemComponents[2];

			float secondNumber = 0.0f;
			bool secondComponentIsNumber = false;

			if (Single.TryParse(secondComponent, out secondNumber) == true) {
				secondComponentIsNumber = true;
			}

			switch (op) {
			case "=":
				GlobalStat.variables[firstComponent] = secondComponentIsNumber == true ? secondNumber : GlobalStat.variables[secondComponent];
				break;
			case "+=":
				GlobalStat.variables[firstComponent] += secondComponentIsNumber == true ? secondNumber : GlobalStat.variables[secondComponent];
				break;
			case "-=":
				GlobalStat.variables[firstComponent] -= secondComponentIsNumber == true ? secondNumber : GlobalStat.variables[secondComponent];
				break;
			}
		}
	}

	/// <summary>
	/// Сохраняем очередь запланированных обработок для уведомлений
	/// </summary>
	void ScheduleCurrentRoutines ()
	{
		// At pause, chat items that have not started yet become notifications 1, 2, 3... seconds
		// apart. Entries not starting with "0x", such as "killChooser" or "hideTypingAnimation",
		// are skipped.
		if (eventsQueue.Count == 0) {
			return;
		}

		List<DalvovanEventDescriptor> answers = new List<DalvovanEventDescriptor>();
		List<DalvovanEventDescriptor> chatMessages = new List<DalvovanEventDescriptor>();

		//вытягиваем только messages или сразу несколько вариантов ответов
		int iterator = 1;
		foreach (string s in eventsQueue) {
			if (s.StartsWith("0x") == false) {//служебные записи пропускаем
                continue;
			}

			string[] bundle = s.Split(new string[]{ServiceSymbols.delimiter0}, System.StringSplitOptions.RemoveEmptyEntries);

            // A key that splits into more than one part is a set of answers; otherwise it is one
            // event id.
            if (bundle.Length > 1) {
                foreach (string answer in bundle) {
                    answers.Add(GameConfigManager.GetEvent(answer));
                }
            }
            else {
                chatMessages.Add(GameConfigManager.GetEvent(bundle[0]));
            }
		}

        //для iOS последнее сообщение планируется отдельно, вместе с вариантами ответов
        bool iPhone = Application.platform == RuntimePlatform.IPhonePlayer;
        // On iOS the last message is held back and sent together with the first two answers.
        bool lastWithAnswers = iPhone && answers.Count > 0 && chatMessages.Count > 0;
        int end = lastWithAnswers ? chatMessages.Count - 1 : chatMessages.Count;

		//ТЕХНИЧЕСКАЯ ЧАСТЬ ДЛЯ НОТИФИКАТОРА////////////////////////////////////////////////////////////////////////////////
		for (int i = 0; i < end; i++) {
			string text = chatMessages[i].text;

			switch(chatMessages[i].type) {
			case DalvovanEventDescriptor.Type.Fail:
			case DalvovanEventDescriptor.Type.Succes:
			case DalvovanEventDescriptor.Type.BusyMessage:
				// Fail, success and busy texts are wrapped in square brackets in the notification.
				text = "[" + text + "]";
				break;
			}

            Debug.Log("SHEDULING ROUTINE " + text + " " + iterator);
            if (iPhone) IOSDalvovanNotificationSender.instance.ScheduleLocalNotification(text, iterator);
            else UM_NotificationController.Instance.ScheduleLocalNotification("Maks", text, iterator);

            iterator++;
		}

        if (lastWithAnswers) {
            string answer0Id = answers[0].id;
            string answer0Text = answers[0].tempText;
            string answer1Id = answers.Count > 1 ? answers[1].id : string.Empty;
            string answer1Text = answers.Count > 1 ? answers[1].tempText : string.Empty;

            Debug.Log("SCHEDULING ROUTINE " + chatMessages[chatMessages.Count - 1].text + " " + iterator + " " + answers[0].text + " " + (answers.Count > 1 ? answers[1].text : string.Empty));

            IOSDalvovanNotificationSender.instance.ScheduleLocalNotification(chatMessages[chatMessages.Count - 1].tempText, iterator, answer0Id, answer0Text, answer1Id, answer1Text);
        }
	}

	string SequenceToString (List<XmlNode> sequence)
	{
		// Joins each node's "id" attribute with "_", for example "a_b_c".
		StringBuilder result = new StringBuilder();;
		foreach (XmlNode node in sequence) {
			if (result.Length > 0) 
				result.Append("_");

			result.Append(node.Attributes.GetNamedItem("id").Value);
		}
		return result.ToString();
	}

    public void ScheduleNotificationAnswer (string message)
    {
    	// Update forwards this answer once a chooser is on screen.
    	GlobalStat.scheduledNotificationAnswer = message;
    }

    //Пропускаем текущие диалоги
	void SkipRoutines ()
	{
		// Flushes the chat queue at once: queued messages are added with no animation, the queues
		// are cleared, and any pending answers are queued again as a fresh chooser.
		if (eventsQueue.Count == 0) {
			return;
		}

		List<DalvovanEventDescriptor> answers = new List<DalvovanEventDescriptor>();
		List<DalvovanEventDescriptor> sequence = new List<DalvovanEventDescriptor>();
		
		int iterator = 1;
		foreach (string s in eventsQueue) {
			if (s.StartsWith("0x") == false) {//служебные записи пропускаем
				continue;
			}
			
			string[] bundle = s.Split(new string[]{ServiceSymbols.delimiter0}, System.StringSplitOptions.RemoveEmptyEntries);
			
			if (bundle.Length > 1) {
				foreach (string answer in bundle) {
					answers.Add(GameConfigManager.GetEvent(answer));
				}
			}
			else {
				sequence.Add(GameConfigManager.GetEvent(bundle[0]));
			}
		}

		foreach (DalvovanEventDescriptor node in sequence)
		{
			// Ids that GameConfigManager could not resolve to an event are skipped.
			if (node == null)
			{
				continue;
			}

			switch (node.type)
			{
			case DalvovanEventDescriptor.Type.Message:
					chatController.AddChatMessage(node.text);
				break;
			case DalvovanEventDescriptor.Type.Fail:
				chatController.AddChatMessage(node.text, ChatController.MessageType.Fail);
				break;
			case DalvovanEventDescriptor.Type.Succes:
				chatController.AddChatMessage(node.text, ChatController.MessageType.Success);
				break;
			case DalvovanEventDescriptor.Type.BusyMessage:
				chatController.AddChatMessage(node.text, ChatController.MessageType.Service);
				break;
			}
		}

		chatController.HideTypingAnimationInstantly();

		eventsQueue.Clear();
		chatRoutines.Clear();

		if (answers.Count > 0)
		{
			StringBuilder ids = new StringBuilder();
			
			foreach (DalvovanEventDescriptor answer in answers) {
				ids.Append(answer.id).Append(ServiceSymbols.delimiter0);
			}
			
			AddChatRoutine(chatController.MakeChooserRoutine(answers), ids.ToString());
		}
	}

	void OnApplicationPause (bool pause)
	{
		// Pauses before initialization are ignored, since the queues and state may not exist yet.
		if (GlobalStat.initialized == false) {
			return;
		}

		if (pause == true) {
			Debug.Log("SHEDULING SEQUENCE FROM PAUSE");
			ScheduleSequence();
			// PlayerPrefs.Save flushes to disk while the app is paused.
			GlobalStat.SaveProgress();
			PlayerPrefs.Save();
		}
		else {
			Debug.Log("APPLYING SCHEDULE FROM PAUSE");
			// ApplySchedule runs first, so chat items it queues are then flushed at once by
			// SkipRoutines.
			ApplySchedule();
			SkipRoutines();
		}
	}

	void OnApplicationQuit ()
	{
		// The sequence was already saved on pause and has not been re-applied since.
		if (GlobalStat.scheduled == true) {
			return;
		}

		Debug.Log("SHEDULING SEQUENCE FROM QUIT");
		ScheduleSequence();
		GlobalStat.SaveProgress();
	}

	public static void Restart ()
	{
		// Resets all state, saves settings and fast mode, then reloads the scene for a new game.
		GlobalStat.ResetAll();
		GlobalStat.SaveSettings();
		GlobalStat.SaveFastMode();
		Application.LoadLevel(Application.loadedLevel);
	}

	public void LastCheckpoint ()
	{
		// With no checkpoint saved, this falls back to a full restart.
		if (GlobalStat.lastCheckpoint == string.Empty) {
			Restart();
			return;
		}

        GlobalStat.checkpointToLoad = GlobalStat.lastCheckpoint;
        GlobalStat.ClearCurrentChooser();
        Application.LoadLevel(Application.loadedLevel);
    }

    void ApplyPulse ()
    {
        // Skipped until initialization ends, so the monitor is not driven from half-loaded
        // variables.
        if (heartMonitorEffect == null || GlobalStat.initialized == false) {
            return;
        }

        if (GlobalStat.variables.ContainsKey("pulse") == true) {
            heartMonitorEffect.SetFrequency(GlobalStat.variables["pulse"]);
        }
    }
#endregion
}
