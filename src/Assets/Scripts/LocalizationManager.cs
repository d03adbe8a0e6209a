/*
 * Keeps two id-to-text tables, button labels and all other texts, filled from the XML file in
 * Resources/Localization named after a language, such as English. English loads first, so any id
 * the chosen language lacks keeps its English text.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public static class LocalizationManager {

	private static Dictionary<string,string> texts = new Dictionary<string, string>();
	private static Dictionary<string,string> buttonTexts = new Dictionary<string, string>();

	//texts of GlobalStat.language over the English ones
	public static void LoadXML(){
		texts = new Dictionary<string, string>();
		buttonTexts = new Dictionary<string, string>();
		LoadLanguage(SystemLanguage.English);
		if(GlobalStat.language != SystemLanguage.English)
			LoadLanguage(GlobalStat.language);
	}

	private static void LoadLanguage(SystemLanguage language){
		TextAsset asset = Resources.Load<TextAsset>("Localization/" + language);
		if(asset == null){
			Debug.Log("No texts for " + language);
			return;
		}
		XmlDocument document = new XmlDocument();
		document.LoadXml(asset.text);
		foreach(XmlNode node in document.DocumentElement.ChildNodes){
			if(node.NodeType != XmlNodeType.Element)
				continue;
			// Elements named button go to the button table, all others to the general one; a
			// repeated id keeps the last text read.
			string id = node.Attributes.GetNamedItem("id").Value;
			(node.Name == "button" ? buttonTexts : texts)[id] = node.InnerText;
		}
	}

	public static string GetString(string id){
		string text;
		return texts.TryGetValue(id, out text) ? text : string.Empty;
	}

	public static string GetButtonText(string name){
		string text;
		return buttonTexts.TryGetValue(name, out text) ? text : string.Empty;
	}

	/// <summary>
	/// Linear scan of the general table only; null means no id has this text, and if two ids share
	/// it the one returned depends on dictionary order.
	/// </summary>
	public static string GetIdByText(string text){
		foreach(KeyValuePair<string, string> pair in texts){
			if(pair.Value == text)
				return pair.Key;
		}
		return null;
	}
}
