/*
 * Global static store for game state: settings, story variables, temporary overrides, temporary
 * text, checkpoints, fast-mode node ids and scheduled event sequences, all persisted in
 * PlayerPrefs. Every key is "hs_" plus a SaveIds suffix. Checkpoint snapshots also prepend the
 * checkpoint id, so checkpoint "c1" stores its variables under "c1hs_qe_variables", while an empty
 * id addresses the live, unscoped copy. Records are newline-separated, with fields joined by
 * ServiceSymbols.delimiter0. LoadProgress must run before SaveCheckpoint, SaveProgress or the
 * fast-mode methods, because checkpoints, checkpointsTime and fastModeString stay null until it
 * does.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;

public static class GlobalStat {

	/// <summary>
	/// These start false, but LoadSettings treats a missing saved value as enabled.
	/// </summary>
	public static bool soundEnabled = false;
	public static bool musicEnabled = false;
	public static bool fastMode = false;
	public static bool initialized = false;
	public static bool scheduled = false;

	public static Dictionary<string, float> variables = new Dictionary<string, float>();
	/// <summary>
	/// These two are parallel lists, where index i of checkpointsTime holds the time text for
	/// checkpoint i, and SaveCheckpoints walks them together.
	/// </summary>
	public static List<string> checkpoints = null;
	public static List<string> checkpointsTime = null;

	/// <summary>
	/// Used only by the obsolete chat methods; it stays null until LoadProgress or ResetAll assigns
	/// it.
	/// </summary>
	private static StringBuilder chatProgress = null;

	public static bool characterBusy = false;

	public static SystemLanguage language;

	public static string lastCheckpoint{
		get{
			return PlayerPrefs.GetString(GetSaveString(SaveIds.lastCheckpoint),string.Empty);
		}
	}

	/// <summary>
	/// Node ids, each followed by "@", for example "a@b@".
	/// </summary>
	private static StringBuilder fastModeString = null;
	public static string checkpointToLoad = string.Empty;


	public static string scheduledNotificationAnswer = string.Empty;


	private static class SaveIds {
		public static readonly string scheduledString = "qe_scheduledString";
		public static readonly string schedulingTime = "qe_schedulingTime";
		public static readonly string tempVars = "qe_tempVars";
		public static readonly string chat_OBSOLETE = "qe_chat";
		public static readonly string chat = "qe_actChat";
		public static readonly string tempText = "qe_tempText";
		public static readonly string variables = "qe_variables";
		public static readonly string currentChooser = "qe_currentChooser";
		public static readonly string characterBusy = "qe_characterBusy";
		public static readonly string lastCheckpoint = "qe_lastCheckpoint";
		public static readonly string checkpoints = "qe_checkpoints";
		public static readonly string checkpointsTime = "qe_checkpointsTime";
		public static readonly string fastModeString = "qe_fastModeString";
		public static readonly string appLanguage = "qe_appLanguage";
		public static readonly string soundEnabled = "qe_soundEnabled";
		public static readonly string musicEnabled = "qe_musicEnabled";
	}

	/// <summary>
	/// Pending overrides of `variables`; GetTempVar reads them first, and ApplyTempVariables
	/// discards them.
	/// </summary>
	private static Dictionary<string,TempVarDescriptor> tempVariables = new Dictionary<string, TempVarDescriptor>();
	private static Dictionary<string,string> tempText = new Dictionary<string, string>();

	private class TempVarDescriptor{
		public string id;
		public float value;
		public float delay;

		public TempVarDescriptor(string _id, float _value, float _delay){
			id = _id;
			value = _value;
			delay = _delay;
		}

		/// <summary>
		/// Produces id, value and delay joined by delimiter0, the line format that
		/// LoadTempVariables parses back.
		/// </summary>
		public override string ToString ()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(id).Append(ServiceSymbols.delimiter0).Append(value)
				.Append(ServiceSymbols.delimiter0).Append(delay);
			return sb.ToString();
		}
	}

	/// <summary>
	/// Returns null for an unknown id rather than throwing.
	/// </summary>
	public static string GetTempText(string id){
		if(tempText.ContainsKey(id)){
			return tempText[id];
		}
		return null;
	}

	public static void SetTempText(string id, string text){
		if(tempText.ContainsKey(id)){
			tempText[id] = text;
		}else{
			tempText.Add(id,text);
		}
	}

	private static string prefix = "hs_";

	public static void AddVariable(string name){
		if (variables.ContainsKey(name)) {
			return;
		}
		variables.Add(name,0.0f);
	}

	/// <summary>
	/// An override wins; otherwise the permanent variable is read, which throws
	/// KeyNotFoundException if the id was never added.
	/// </summary>
	public static float GetTempVar(string id){
		if (tempVariables.ContainsKey(id)) {
			return tempVariables[id].value;
		}
		return variables[id];
	}

	/// <summary>
	/// An existing descriptor is updated in place, so repeated sets never create duplicates.
	/// </summary>
	public static void SetTempVar(string id, float value, float delay){
		if(tempVariables.ContainsKey(id)){
			tempVariables[id].value = value;
			tempVariables[id].delay = delay;
		}else{
			tempVariables.Add(id, new TempVarDescriptor(id,value,delay));
		}
	}

	[Obsolete]
	public static void RegisterEvent(string message, ChatController.MessageType messageType){
		chatProgress.Append(message).Append(ServiceSymbols.delimiter1)
					.Append((int)messageType).Append(ServiceSymbols.delimiter0);
		chatProgress.Append("\n");
	}

	[Obsolete]
	public static void RegisterEvent(string[] messages){
		foreach(string item in messages){
			chatProgress.Append(item).Append(ServiceSymbols.delimiter0);
		}
		chatProgress.Append("\n");
	}

	public static string GetChatString(string checkpointId = ""){
		return PlayerPrefs.GetString(checkpointId + GetSaveString(SaveIds.chat),string.Empty);
	}

	public static string GetChatString_OBSOLETE(){
		return chatProgress.ToString();
	}

	public static void SaveFastMode(){
		PlayerPrefs.SetString(GetSaveString(SaveIds.fastModeString),fastModeString.ToString());
	}

	public static void LoadFastMode(){
		fastModeString = new StringBuilder(PlayerPrefs.GetString(GetSaveString(SaveIds.fastModeString),string.Empty));
	}

	public static void SaveSettings(){
		PlayerPrefs.SetInt(GetSaveString(SaveIds.soundEnabled),soundEnabled ? 1 : 0);
		PlayerPrefs.SetInt(GetSaveString(SaveIds.musicEnabled),musicEnabled ? 1 : 0);
		PlayerPrefs.SetInt(GetSaveString(SaveIds.appLanguage),(int)language);
	}
	
	public static void LoadSettings(){
		// A default of 1 means sound and music count as on when nothing has been saved yet.
		soundEnabled = PlayerPrefs.GetInt(GetSaveString(SaveIds.soundEnabled),1) == 1;
		musicEnabled = PlayerPrefs.GetInt(GetSaveString(SaveIds.musicEnabled),1) == 1;
		if(PlayerPrefs.HasKey(GetSaveString(SaveIds.appLanguage))){
			language = (SystemLanguage)PlayerPrefs.GetInt(GetSaveString(SaveIds.appLanguage));
		}else{
			// Without a saved choice, the device language is used.
			language = Application.systemLanguage;
		}
	}

	[Obsolete]
	public static void SaveCurrentChooser(List<DalvovanEventDescriptor> answers, string checkpointId = ""){
		StringBuilder sb = new StringBuilder();
		foreach(DalvovanEventDescriptor item in answers){
			sb.Append(item.id).Append("\n");
		}
		PlayerPrefs.SetString(checkpointId + GetSaveString(SaveIds.currentChooser),sb.ToString());
	}

	[Obsolete]
	public static List<DalvovanEventDescriptor> LoadCurrentChooser(){
		List<DalvovanEventDescriptor> answers = new List<DalvovanEventDescriptor>();
		string savedChooser = PlayerPrefs.GetString(GetSaveString(SaveIds.currentChooser),string.Empty).Trim();
		string[] ids = savedChooser.Split(new string[]{"\n"}, StringSplitOptions.RemoveEmptyEntries);
		foreach(string id in ids){
			answers.Add(GameConfigManager.GetEvent(id));
		}
		return answers;
	}

	[Obsolete]
	public static void ClearCurrentChooser(){
		PlayerPrefs.DeleteKey(GetSaveString(SaveIds.currentChooser));
	}

	/// <summary>
	/// Each line is the event id, delimiter0 and its tempTime, which GetScheduledSequence reads
	/// back into startTime.
	/// </summary>
	public static void SaveScheduledSequence(List<DalvovanEventDescriptor> sequence, string checkpointId = ""){
		StringBuilder sb = new StringBuilder();
		foreach(DalvovanEventDescriptor item in sequence){
			sb.Append(item.id).Append(ServiceSymbols.delimiter0)
				.Append(item.tempTime).Append("\n");
		}
		PlayerPrefs.SetString(checkpointId + GetSaveString(SaveIds.scheduledString),sb.ToString());
	}

	public static List<DalvovanEventDescriptor> GetScheduledSequence(string checkpointId = ""){
		List<DalvovanEventDescriptor> sequence = new List<DalvovanEventDescriptor>();
		string savedSequence = PlayerPrefs.GetString(checkpointId + GetSaveString(SaveIds.scheduledString),string.Empty).Trim();
		string[] ids = savedSequence.Split(new string[]{"\n"}, StringSplitOptions.RemoveEmptyEntries);
		foreach(string idAndTime in ids){
			String[] idTimePair = idAndTime.Trim().Split(new string[]{ServiceSymbols.delimiter0},StringSplitOptions.RemoveEmptyEntries);
			// Ids that no longer match a configured event are logged and skipped, so the returned
			// list can be shorter than the saved one.
			DalvovanEventDescriptor ev = GameConfigManager.GetEvent(idTimePair[0]);
			if(ev == null) {
				Debug.LogError("No such id in xml (GetScheduledSequence) " + idTimePair[0]);
				continue;
			}
			// For a saved line "e5", delimiter0, "12.5", event e5 gets startTime 12.5.
			float time = float.Parse(idTimePair[1]);
			ev.startTime = time;
			sequence.Add(ev);
		}
		return sequence;
	}

	public static void SaveSchedulingTime(string checkpointId = ""){
		string savedTime = Utils.GetTime().ToString();
		PlayerPrefs.SetString(checkpointId + GetSaveString(SaveIds.schedulingTime), savedTime);
	}

	public static double GetSchedulingTime(string checkpointId = ""){
		// A missing key yields "0" for the conversion.
		return Utils.StringToTime(PlayerPrefs.GetString(checkpointId + GetSaveString(SaveIds.schedulingTime),"0"));
	}


	public static void SaveTempVariables(string checkpointId = ""){
		StringBuilder sb = new StringBuilder();
		foreach (KeyValuePair<string, TempVarDescriptor> item in tempVariables) {
			sb.Append(item.Value.ToString()).Append("\n");
		}
		PlayerPrefs.SetString(checkpointId + GetSaveString(SaveIds.tempVars),sb.ToString());
	}

	/// <summary>
	/// Entries are merged through SetTempVar, so overrides already in memory but absent from the
	/// save are kept.
	/// </summary>
	public static void LoadTempVariables(string checkpointId = ""){
		string tempVarsFromSave = PlayerPrefs.GetString(checkpointId + GetSaveString(SaveIds.tempVars),string.Empty).Trim();
		string[] ids = tempVarsFromSave.Split(new string[]{"\n"}, StringSplitOptions.RemoveEmptyEntries);
		foreach(string idValueDelay in ids){
			String[] descr = idValueDelay.Trim().Split(new string[]{ServiceSymbols.delimiter0},StringSplitOptions.RemoveEmptyEntries);
			SetTempVar(descr[0],float.Parse(descr[1]),float.Parse(descr[2]));
		}
	}

	/// <summary>
	/// Clearing only drops the overrides, so GetTempVar falls back to `variables`; the override
	/// values are not copied into it.
	/// </summary>
	public static void ApplyTempVariables(){
		tempVariables.Clear();
	}

	public static void ResetAll(){
		// DeleteAll removes every PlayerPrefs key, including settings, the fast-mode string and
		// the log, not just progress.
		PlayerPrefs.DeleteAll();
		chatProgress = new StringBuilder();
		// Keys are copied to an array first, because assigning into a Dictionary while enumerating
		// its Keys invalidates the enumerator.
		string[] varkeys = new string[variables.Count];
		int i = 0;
		foreach(string key in variables.Keys){
			varkeys[i++] = key;
		}
		foreach(string key in varkeys){
			variables[key] = 0.0f;
		}
	}

	/// <summary>
	/// Returns false for a checkpoint id already reached. Otherwise it snapshots variables, temp
	/// text and characterBusy under the id and records it as the last checkpoint. The in-memory
	/// checkpoint list is persisted later, by SaveCheckpoints.
	/// </summary>
	public static bool SaveCheckpoint(string id){
		if(GlobalStat.checkpoints.Contains(id)){
			return false;
		}
		checkpoints.Add(id);
		checkpointsTime.Add(System.DateTime.Now.ToString());
		SaveVariables(id);
		SaveTempText(id);
		PlayerPrefs.SetString(GetSaveString(SaveIds.lastCheckpoint),id);
		PlayerPrefs.SetInt(id + GetSaveString(SaveIds.characterBusy),characterBusy ? 1 : 0);
		Debug.Log("CHECKPOINT REACHED! " + checkpoints.Contains(id));
		return true;
	}

	/// <summary>
	/// Writes the live, unscoped copy of progress; fastModeString must already be loaded, or
	/// SaveFastMode dereferences null.
	/// </summary>
	public static void SaveProgress(){
		SaveVariables();
		SaveTempText();
		SaveCheckpoints();
		SaveFastMode();
		PlayerPrefs.SetInt(GetSaveString(SaveIds.characterBusy),characterBusy ? 1 : 0);
	}

	/// <summary>
	/// Variables, chat and temp text come from the given checkpoint's snapshot, while the
	/// checkpoint list and fast-mode ids come from the global keys. An empty id reloads the live
	/// state.
	/// </summary>
	public static void LoadProgress(string checkpointId){
		LoadVariables(checkpointId);
		LoadChat_OBSOLETE(checkpointId);
		LoadTempText(checkpointId);
		LoadCheckpoints();
		LoadFastMode();
		characterBusy = PlayerPrefs.GetInt(checkpointId+GetSaveString(SaveIds.characterBusy),0) == 1;
	}

	public static void SaveCheckpoints(){
		StringBuilder chechpointsSB = new StringBuilder();
		StringBuilder checkpointTimesSB = new StringBuilder();
		// The loop runs over checkpoints.Count, so checkpointsTime must hold at least as many
		// entries.
		for(int i = 0; i < checkpoints.Count; i++){
			chechpointsSB.Append(checkpoints[i]).Append(ServiceSymbols.delimiter0);
			checkpointTimesSB.Append(checkpointsTime[i]).Append(ServiceSymbols.delimiter0);
		}
		PlayerPrefs.SetString(GetSaveString(SaveIds.checkpoints),chechpointsSB.ToString());
		PlayerPrefs.SetString(GetSaveString(SaveIds.checkpointsTime),checkpointTimesSB.ToString());
	}

	static void LoadCheckpoints(){
		string strCheckpoints = PlayerPrefs.GetString(GetSaveString(SaveIds.checkpoints),string.Empty);
		// Each entry is written with a trailing delimiter, and RemoveEmptyEntries drops the empty
		// piece after it.
		string[] ids = strCheckpoints.Split(new string[]{ServiceSymbols.delimiter0}, StringSplitOptions.RemoveEmptyEntries);
		string[] times = PlayerPrefs.GetString(GetSaveString(SaveIds.checkpointsTime),string.Empty).Split(new string[]{ServiceSymbols.delimiter0}, StringSplitOptions.RemoveEmptyEntries);
		checkpointsTime = new List<string>(times);
		checkpoints = new List<string>(ids);
	}

	public static void SaveChat(string chatDescription, string checkpointId = ""){
		// Saving in the current format removes the old-format chat key for the same scope.
		if(PlayerPrefs.HasKey(checkpointId + GetSaveString(SaveIds.chat_OBSOLETE)))
		{
			PlayerPrefs.DeleteKey(checkpointId + GetSaveString(SaveIds.chat_OBSOLETE));
		}
		PlayerPrefs.SetString(checkpointId + GetSaveString(SaveIds.chat),chatDescription);
	}

	static void LoadChat_OBSOLETE(string checkpointId = ""){
		chatProgress = new StringBuilder(PlayerPrefs.GetString(checkpointId + GetSaveString(SaveIds.chat_OBSOLETE),string.Empty));
	}

	public static void ClearTempText() {
		tempText = new Dictionary<string, string>();
	}

	static void SaveTempText(string checkpointId = ""){
		StringBuilder sb = new StringBuilder();
		foreach(KeyValuePair<string, string> pair in tempText){
			sb.Append(pair.Key).Append(ServiceSymbols.delimiter0).Append(pair.Value).Append("\n");
		}
		PlayerPrefs.SetString(checkpointId + GetSaveString(SaveIds.tempText),sb.ToString());
	}

	static void LoadTempText(string checkpointId = ""){
		string tempTextFromSave = PlayerPrefs.GetString(checkpointId + GetSaveString(SaveIds.tempText),string.Empty).Trim();
		string[] varpairs = tempTextFromSave.Split(new string[]{"\n"}, StringSplitOptions.RemoveEmptyEntries);
		foreach(string varpair in varpairs){
			// Splitting with None keeps an empty text value at index 1, and text is cut at its
			// first delimiter0.
			String[] varandvalue = varpair.Trim().Split(new string[]{ServiceSymbols.delimiter0},StringSplitOptions.None);
			tempText[varandvalue[0]] = varandvalue[1];
		} 
	}

	static void SaveVariables(string checkpointId = ""){
		StringBuilder sb = new StringBuilder();
		foreach(KeyValuePair<string, float> pair in variables){
			sb.Append(pair.Key).Append(ServiceSymbols.delimiter0).Append(pair.Value).Append("\n");
		}
		PlayerPrefs.SetString(checkpointId + GetSaveString(SaveIds.variables),sb.ToString());
	}

	static void LoadVariables(string checkpointId = ""){
		string varsFromSave = PlayerPrefs.GetString(checkpointId + GetSaveString(SaveIds.variables),string.Empty).Trim();
		string[] varpairs = varsFromSave.Split(new string[]{"\n"}, StringSplitOptions.RemoveEmptyEntries);
		foreach(string varpair in varpairs){
			String[] varandvalue = varpair.Trim().Split(new string[]{ServiceSymbols.delimiter0},StringSplitOptions.RemoveEmptyEntries);
			// The indexer overwrites or adds each saved name, and variables missing from the save
			// keep their current values.
			variables[varandvalue[0]] = float.Parse(varandvalue[1]);
		} 
	}

	public static void clearScheduledSequence(){
		// Only the unscoped key is removed; checkpoint-scoped sequences remain.
		PlayerPrefs.DeleteKey(GetSaveString(SaveIds.scheduledString));
	}

	public static void AddFastModeNode(string id){
		// Prefixing "@" lets the first id match too: with "a@b@", the search for "@b@" in "@a@b@"
		// succeeds. This check is case-sensitive.
		if(("@" + fastModeString.ToString()).IndexOf("@"+id+"@") == -1){
			fastModeString.Append(id).Append("@");
		}
	}

	public static bool FastModeNodeExist(string id){
		string allIds = "@" + fastModeString.ToString();
		// This lookup ignores case, unlike the duplicate check in AddFastModeNode.
		return !(allIds.IndexOf("@" + id + "@",StringComparison.OrdinalIgnoreCase) == -1);
	}

	public static float time{
		// Seconds since the game started, from Unity's frame time.
		get{return Time.time;}
	}

	public static string serviceString = "!";

	static string GetSaveString(string id){
		return prefix + id;
	}

	/// <summary>
	/// Appends the message and rewrites the whole accumulated log under a fixed, unprefixed key on
	/// every call.
	/// </summary>
	public static void DalvovanLog(string m){
		serviceString += m + "\n";
		PlayerPrefs.SetString("joposhnick",serviceString);
	}

	public static void LoadDalvovanLog(){
		// Replaces the initial "!" with the saved log, or with an empty string if nothing has been
		// saved.
		serviceString = PlayerPrefs.GetString("joposhnick",string.Empty);
	}
}
