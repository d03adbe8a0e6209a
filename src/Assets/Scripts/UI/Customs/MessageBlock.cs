/*
 * Shows one chat message whose text comes from GameConfigManager by textId and whose Type picks
 * colour, alignment and font size. It serializes as prefix, textId, ';' and the type number, e.g.
 * "message_abc;2" for Success, and InitWithString reverses that. Its height is the text's
 * preferred height plus 20. Init must run first to cache the transform and Text, and InitAndAppear
 * sets busy while it grows the block and fades in the text.
 */
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class MessageBlock : UIElement
{
	public enum Type
	{
		Default,
        Fail,
		Success,
		Service
	}

	public static readonly string prefix = "message_";

	public Type type;
	public string textId;
	
	RectTransform cashedTransform;
	Text textField;
	
	public void Init()
	{
		cashedTransform = GetComponent<RectTransform>();
		textField = GetComponentInChildren<Text>();
	}

	public RectTransform GetTransform()
	{
		return cashedTransform;
	}

	public void SetType(Type _type)
	{
		type = _type;
		switch (type)
		{
			case Type.Default:
				textField.color = Utils.HexToColor("65CE5A");
                textField.alignment = TextAnchor.MiddleLeft;
                textField.fontSize = 45;
			break;
            case Type.Fail:
                textField.color = Utils.HexToColor("921A17");
                textField.alignment = TextAnchor.MiddleCenter;
                textField.fontSize = 60;
                break;
			case Type.Success:
				textField.color = Utils.HexToColor("9F77D9");
                textField.alignment = TextAnchor.MiddleCenter;
                textField.fontSize = 60;
			break;
			case Type.Service:
				textField.color = Utils.HexToColor("FFFFFF");
                textField.alignment = TextAnchor.MiddleCenter;
                textField.fontSize = 60;
			break;
		}
	}

	public Coroutine SetTextById(string id)
	{
		textId = id;
		return StartCoroutine(SetTextAndUpdateRoutine(GameConfigManager.GetEvent(textId).tempText));
	}
	
	public override string GetDescriptionString()
	{
		StringBuilder builder = new StringBuilder(prefix);
		builder.Append(textId).Append(";");
		builder.Append((int)type);
		return builder.ToString();
	}
	
	/// <summary>
	/// Throws if there is no field after the id or it is not an integer; empty fields are dropped,
	/// so "message_a;;1" still parses.
	/// </summary>
	public override void InitWithString(string description)
	{
		description = description.Substring(prefix.Length);
		string[] info = description.Split(new[]{";"}, System.StringSplitOptions.RemoveEmptyEntries); 
		textId = info[0]; 
		SetType ((Type)int.Parse(info[1]));
	}

	/// <summary>
	/// An unknown id logs an error and leaves the text empty; the height is still set from it.
	/// </summary>
	public override Coroutine UpdateVisuals()
	{
        DalvovanEventDescriptor desc = GameConfigManager.GetEvent(textId);
        string text = string.Empty;
        if (desc != null)
        {
            text = desc.tempText;
        }
        else
        {
            Debug.LogError("No such id in xml (message)" + textId);
        }
        return StartCoroutine(SetTextAndUpdateRoutine(text));
	}

	public override Coroutine InitAndAppear(string description)
	{
		InitWithString(description);
		return StartCoroutine(InitAndAppearRoutine());
	}

	/// <summary>
	/// Non-Default types are shown in brackets, e.g. "Done" becomes "[Done]".
	/// </summary>
	void SetText(string text)
	{
        if (type != Type.Default)
        {
            text = "[" + text + "]";
        }
        textField.text = text;
	}

	void Hide()
	{
		foreach (RectTransform child in cashedTransform)
		{
			child.gameObject.SetActive(false);
		}
		GetComponent<Image>().enabled = false;
	}

	void Show()
	{
		foreach (RectTransform child in cashedTransform)
		{
			child.gameObject.SetActive(true);
		}
		GetComponent<Image>().enabled = true;
	}

    IEnumerator SetTextAndUpdateRoutine(string text)
    {
        SetText(text);
		yield return StartCoroutine(UpdateSizeRoutine());
    }

    /// <summary>
    /// Waits to the end of the frame before reading preferredHeight, then adds 20 units of padding,
    /// e.g. 130 becomes 150.
    /// </summary>
    IEnumerator UpdateSizeRoutine()
    {
        yield return new WaitForEndOfFrame();
        cashedTransform.sizeDelta = new Vector2(cashedTransform.sizeDelta.x, textField.preferredHeight + 20.0f);
    }

	/// <summary>
	/// Sets the text with the block hidden and waits one frame, then marks busy and over 0.4 s
	/// grows the height from 0 to preferredHeight + 20 while fading the text from clear to the
	/// colour SetType chose, ending on the exact values.
	/// </summary>
	IEnumerator InitAndAppearRoutine()
	{
        float startTime = Time.time; 
        float time = 0.4f;
        float delta = 0.0f;

		SetText(GameConfigManager.GetEvent(textId).tempText);
		Hide();
		yield return null;

		busy = true;
        Vector2 startSize = new Vector2(cashedTransform.sizeDelta.x, 0.0f);
        Vector2 targetSize = new Vector2(cashedTransform.sizeDelta.x, textField.preferredHeight + 20.0f);
		Color startColor = Color.clear;
		Color targetColor = textField.color;
		Show();

		while (delta < time)
		{
            float ratio = delta / time;
			cashedTransform.sizeDelta = Vector2.Lerp(startSize, targetSize, Utils.DynamicRatio(ratio));
			textField.color = Color.LerpUnclamped(startColor, targetColor, Utils.DynamicRatio(ratio));
			yield return null;
			delta = Time.time - startTime;
		}
		cashedTransform.sizeDelta = targetSize;
		textField.color = targetColor;
		busy = false;
	}
}
