/*
 * Holds one node of an event graph: its kind, id, localized or encoded text, delay, next-event
 * links and checkpoint flag. The XML constructor reads a node's "type" attribute as a string and
 * fills only the fields that type uses. Action and condition nodes turn their child elements into
 * a "##"-separated string and register their variables with GlobalStat. The text property fills in
 * %%name%% placeholders from GlobalStat temp variables each time it is read. SaveText and tempText
 * keep a filled-in copy per id.
 */
using System.Collections.Generic;
using System.Xml;
using System;
using System.Text;
using System.Globalization;

public class DalvovanEventDescriptor
{
	public enum Type{
		Message = 0,
		Answer = 1,
		Condition = 2,
		Action = 3,
		Fail = 4,
		Succes = 5,
		BusyMessage = 6}
	;
	public string id;
	public Type type;
	public float startTime;
	public float tempTime;
	public float delay;
	public List<string> links;
	public List<string> falseLinks;
	public bool isCheckpoint;
	private string _text;

	//caches
	private static Dictionary<string,int> cache;

	/// <summary>
	/// Sets only the type, text and an empty links list. id stays null and falseLinks is not
	/// created.
	/// </summary>
	public DalvovanEventDescriptor(Type _type,string __text)
	{
		links = new List<string>();
		type = _type;
		_text = __text;
	}

	//constructs DalvovanEvent from XML-node
	public DalvovanEventDescriptor(XmlNode node)
	{
		links = new List<string>();
		// These cases go by the attribute string, not the enum numbers: "2" gives Action and "3"
		// gives Condition. For an unknown value no case matches, so type stays Message and _text
		// stays null. A missing attribute makes .Value throw.
		switch (node.Attributes.GetNamedItem("type").Value) {
		case "0":
			type = Type.Message;
			_text = LocalizationManager.GetString (node.Attributes.GetNamedItem ("id").Value);
			// The delay is parsed with the invariant culture, so "1.5" reads the same everywhere.
			// A value that does not parse becomes 0.
			if (!float.TryParse (node.Attributes.GetNamedItem ("delay").Value, NumberStyles.Float, CultureInfo.InvariantCulture, out delay)) {
				delay = 0f;
			}
			break;
		case "1":
			type = Type.Answer;
			_text = LocalizationManager.GetString (node.Attributes.GetNamedItem ("id").Value);
			break;
		case "2":
			type = Type.Action;
			if (!float.TryParse (node.Attributes.GetNamedItem ("delay").Value, NumberStyles.Float, CultureInfo.InvariantCulture, out delay)) {
				delay = 0f;
			}
			foreach (XmlNode child in  node.ChildNodes) {
				if (child.Name == "actions") {
					var builder = new StringBuilder ();
					foreach (XmlNode varNode in  child.ChildNodes) {
						string left = varNode.Attributes.GetNamedItem ("left").Value;
						string right = varNode.Attributes.GetNamedItem ("right").Value;
						builder.Append (left).Append ("##");
						builder.Append (varNode.Attributes.GetNamedItem ("action").Value).Append ("##");
						builder.Append (right).Append ("##");
						// Each action becomes "left##action##right##@@". For example, hp, +, 5
						// gives "hp##+##5##@@". A right side that is not a number is also
						// registered as a variable.
						builder.Append ("@@");
						GlobalStat.AddVariable (left);
						float number;
						if (!float.TryParse (right, out number)) {
							GlobalStat.AddVariable (right);
						}
					}
					_text = builder.ToString();
				}
			}
			break;
		case "3":
			type = Type.Condition;
			falseLinks = new List<string>();
			foreach (XmlNode child in  node.ChildNodes) {
				if (child.Name == "actions") {
					var builder = new StringBuilder ();
					foreach (XmlNode varNode in  child.ChildNodes) {
						string left = varNode.Attributes.GetNamedItem ("left").Value;
						string right = varNode.Attributes.GetNamedItem ("right").Value;
						builder.Append (left).Append ("##");
						builder.Append (varNode.Attributes.GetNamedItem ("action").Value).Append ("##");
						// Conditions write no "@@" between entries, and _text is reassigned after
						// each entry with the whole text so far.
						builder.Append (right).Append ("##");
						GlobalStat.AddVariable (left);
						float number;
						if (!float.TryParse (right, out number)) {
							GlobalStat.AddVariable (right);
						}
						_text = builder.ToString();
					}
				}
				if (child.Name == "trueLinks") {
					foreach (XmlNode link in child.ChildNodes) {
						// True links share the links list with plain "links" children, while false
						// links get their own list.
						links.Add (link.Attributes.GetNamedItem ("id").Value);
					}
				}
				if (child.Name == "falseLinks") {
					foreach (XmlNode link in child.ChildNodes) {
						falseLinks.Add (link.Attributes.GetNamedItem ("id").Value);
					}
				}
			}
			break;
		case "4":
			type = Type.Fail;
			_text = LocalizationManager.GetString (node.Attributes.GetNamedItem ("id").Value);
			break;
		case "5":
			type = Type.Succes;
			_text = LocalizationManager.GetString (node.Attributes.GetNamedItem ("id").Value);
			break;
		case "6":
			type = Type.BusyMessage;
			_text = LocalizationManager.GetString (node.Attributes.GetNamedItem ("id").Value);
			break;
		}
		id = node.Attributes.GetNamedItem ("id").Value;

		XmlNode cpoint = node.Attributes.GetNamedItem ("checkpoint");
		if (cpoint != null) {
			// Only the exact string "true" marks a checkpoint.
			isCheckpoint = cpoint.Value == "true";
		} else {
			isCheckpoint = false;
		}

		foreach (XmlNode child in  node.ChildNodes) {
			if (child.Name == "links") {
				
				foreach (XmlNode link in child.ChildNodes) {
					links.Add(link.Attributes.GetNamedItem("id").Value); 
				}
			}
		}
	}

	public void SaveText(){
		// Only text with placeholders is stored. The stored copy keeps the variable values as they
		// are now, while text keeps reading the current values.
		if (_text.Contains ("%%")) {
			GlobalStat.SetTempText (id, text);
		}
	}


	public string tempText {
		get {
			string tmp = GlobalStat.GetTempText (id);
			return tmp == null ? text : tmp;
		}
	}


	public string text {
		get {
			string temp = _text;
			int counter = 0;
			int argTag = temp.IndexOf ("%%");
			// At most 10 passes. Example: "You have %%gold%% coins" with gold = 5 gives "You have
			// 5 coins". A "%%" with no closing pair is found again at the same index until the
			// counter runs out, and the text is then returned as it stands.
			while (argTag != -1 && counter++ < 10) {
				int endArgTag = temp.IndexOf ("%%", argTag + 2);
				if (endArgTag != -1) {
					string argString = temp.Substring (argTag + 2, endArgTag - argTag - 2);
					temp = temp.Remove (argTag, (endArgTag - argTag + 2));
					temp = temp.Insert (argTag, GlobalStat.GetTempVar (argString).ToString()); 
				}
				// The search starts again where the value was inserted, so the inserted value is
				// scanned too.
				argTag = temp.IndexOf ("%%", argTag);
			}
			return temp;
		}
	}

	public string GetLinks(XmlNode node)
	{
		// Joins the ids of all "links" children with delimiter0, the separator
		// ChatController.AddDeadChatEvent splits on. It reads only the given node, not this
		// instance.
		var builder = new StringBuilder ();
		foreach (XmlNode child in  node.ChildNodes) {
			if (child.Name == "links") {
				foreach (XmlNode link in child.ChildNodes) {
					if (builder.Length > 0) {
						builder.Append (ServiceSymbols.delimiter0);
					}
					builder.Append (link.Attributes.GetNamedItem ("id").Value); 
				}
			}
		}

		return builder.ToString();
	}


}
