/*
 * Reads the story XML into a table of event descriptors keyed by id, and remembers the first event
 * read and the busy-message event. GetSequence walks links depth first from a given event and
 * lists the events to come with their times. On that walk a condition picks one of two link lists
 * by testing temporary variables, and an action changes them through GlobalStat, both parsing
 * their rule from the event text.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public static class GameConfigManager {

	private static Dictionary<string,DalvovanEventDescriptor> events = new Dictionary<string, DalvovanEventDescriptor>();
	private static DalvovanEventDescriptor firstEvent = null;
	private static DalvovanEventDescriptor busyMessageNode = null;

	//events of the story; texts come from LocalizationManager, so it loads first
	public static void LoadXML(){
		events = new Dictionary<string, DalvovanEventDescriptor>();
		firstEvent = null;
		busyMessageNode = null;
		XmlDocument document = new XmlDocument();
		document.LoadXml(Resources.Load<TextAsset>("story").text);
		foreach(XmlNode node in document.DocumentElement.ChildNodes){
			if(node.NodeType != XmlNodeType.Element)
				continue;
			DalvovanEventDescriptor gameEvent = new DalvovanEventDescriptor(node);
			events[gameEvent.id] = gameEvent;
			if(firstEvent == null)
				firstEvent = gameEvent;
			if(gameEvent.type == DalvovanEventDescriptor.Type.BusyMessage)
				busyMessageNode = gameEvent;
		}
	}

	public static DalvovanEventDescriptor GetEvent(string id){
		DalvovanEventDescriptor gameEvent;
		// An unknown id gives null; GetSequence logs such a link and skips it.
		return events.TryGetValue(id, out gameEvent) ? gameEvent : null;
	}

	public static DalvovanEventDescriptor GetFirstEvent(){
		return firstEvent;
	}

	public static DalvovanEventDescriptor GetBusyMessageNode(){
		return busyMessageNode;
	}

	//the timeline from gameEvent on, as it will go while the app is away: tempTime is the time of each event,
	//variables change only as temp variables; the walk stops at answers and when it comes back to firstEvent
	public static void GetSequence(DalvovanEventDescriptor gameEvent, ref List<DalvovanEventDescriptor> sequence, float time, DalvovanEventDescriptor firstEvent, bool looped){
		// looped is false only on the outer call, so the start event may itself be firstEvent;
		// once a later step reaches firstEvent again, that branch ends.
		if(looped && gameEvent == firstEvent)
			return;

		gameEvent.tempTime = time;
		List<string> links = gameEvent.links;
		if(gameEvent.type == DalvovanEventDescriptor.Type.Condition){
			links = CheckTempCondition(gameEvent) ? gameEvent.links : gameEvent.falseLinks;
		}else{
			if(gameEvent.type == DalvovanEventDescriptor.Type.Action)
				TempVarAction(gameEvent);
			gameEvent.SaveText();
			sequence.Add(gameEvent);
			if(gameEvent.type == DalvovanEventDescriptor.Type.Answer)
				return;
		}

		// Every link is followed, so two links give both branches in one list, depth first; times
		// add up, e.g. from time 10, a link with delay 5 gets 15 and its own link with delay 3
		// gets 18.
		foreach(string linkedEventId in links){
			DalvovanEventDescriptor linkedEvent = GetEvent(linkedEventId);
			if(linkedEvent == null){
				Debug.LogError("No such id in xml (GetSequence) " + linkedEventId);
				continue;
			}
			GetSequence(linkedEvent, ref sequence, time + linkedEvent.delay, firstEvent, true);
		}
	}

	private static bool CheckTempCondition(DalvovanEventDescriptor condition){
		// Text has the form left##op##right, e.g. money##>=##10: left is a temp variable, right a
		// number or a temp variable name; an operator not listed gives false.
		string[] splitted = condition.text.Trim().Split(new string[]{"##"}, System.StringSplitOptions.RemoveEmptyEntries);
		float left = GlobalStat.GetTempVar(splitted[0]);
		float right = TempValue(splitted[2]);
		switch(splitted[1]){
		case "==" :
			return left == right;
		case "<" :
		case "&lt;" :
			return left < right;
		case ">" :
		case "&gt;" :
			return left > right;
		case ">=" :
			return left >= right;
		case "<=" :
			return left <= right;
		}
		return false;
	}

	private static void TempVarAction(DalvovanEventDescriptor varAction){
		// Actions are split by @@ and run in order, each as name##op##operand, e.g.
		// a##+=##2@@b##=##5; an unknown operator writes the old value back unchanged.
		string[] allActions = varAction.text.Trim().Split(new string[]{"@@"}, System.StringSplitOptions.RemoveEmptyEntries);
		foreach(string action in allActions){
			string[] actionInfo = action.Trim().Split(new string[]{"##"}, System.StringSplitOptions.RemoveEmptyEntries);
			float value = GlobalStat.GetTempVar(actionInfo[0]);
			float operand = TempValue(actionInfo[2]);
			if(actionInfo[1] == "=")
				value = operand;
			else if(actionInfo[1] == "+=")
				value += operand;
			else if(actionInfo[1] == "-=")
				value -= operand;
			GlobalStat.SetTempVar(actionInfo[0], value, varAction.tempTime);
		}
	}

	private static float TempValue(string source){
		float value;
		return float.TryParse(source, out value) ? value : GlobalStat.GetTempVar(source);
	}
}
