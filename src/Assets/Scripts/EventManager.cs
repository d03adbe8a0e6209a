/*
 * Static relay for three game events: each Send method raises its event, and every handler
 * subscribed at that moment runs at once on the caller's thread; with no handler the send does
 * nothing. Being static, subscriptions last until removed, across scene loads too.
 */
using UnityEngine;

public static class EventManager {

	public delegate void ChooserEventHandler(string id);
	public delegate void LoadCheckpointEventHandler(string id);
	public delegate void ChangeLanguageEventHandler(SystemLanguage language);

	public static event ChooserEventHandler ChooserEvent;
	public static event LoadCheckpointEventHandler LoadCheckpointEvent;
	public static event ChangeLanguageEventHandler ChangeLanguageEvent;

	public static void SendChooserEvent(string id){
		if(ChooserEvent != null)
			ChooserEvent(id);
	}

	public static void SendLoadCheckpointEvent(string id){
		if(LoadCheckpointEvent != null)
			LoadCheckpointEvent(id);
	}

	public static void SendChangeLanguageEvent(SystemLanguage language){
		if(ChangeLanguageEvent != null)
			ChangeLanguageEvent(language);
	}
}
