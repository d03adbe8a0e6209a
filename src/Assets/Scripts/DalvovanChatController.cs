/*
 * Wraps the CustomScrollRect found at Init and appends chat content to its bottom: messages are
 * encoded as description strings, built into blocks from UIFactory, and their visual update is
 * returned as a Coroutine that callers can yield on. The other methods pass straight through to
 * the scroll rect, so Init must run before any of them.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Text;

public class DalvovanChatController : MonoBehaviour
{
    CustomScrollRect scrollRect;

    public void Init()
    {
        scrollRect = FindObjectOfType<CustomScrollRect>();
        scrollRect.Init();
    }

    public Coroutine AddChatMessage(string id, MessageBlock.Type type)
    {
        return StartCoroutine(AddChatMessageRoutine(id, type));
    }

    public Coroutine AddChooser(string description)
    {
        return StartCoroutine(AddChooserRoutine(description));
    }

    public void AddDescriptionToPool(string description)
    {
        scrollRect.AddToPool(description);
    }

    public Coroutine FillScreenFromPool()
    {
        return scrollRect.FillScreenFromPool();
    }

    public void KillCurrentChooser(string chosenId)
    {
        scrollRect.KillCurrentChooser(chosenId);
    }

    public bool BusyMessageAtTheEnd()
    {
        return scrollRect.BusyMessageAtTheEnd();
    }

    public string GetLastEventDescription()
    {
        return scrollRect.GetLastEventDescription();
    }

    public CustomScrollRect GetScrollRect()
    {
        return scrollRect;
    }

    public string GetChatDescription()
    {
        return scrollRect.GetChatDescription();
    }

    public static string GetMessageDescription(string id, MessageBlock.Type type)
    {
        // Encodes the prefix, the id, ";", then the numeric type; for example, id "m12" with type
        // value 2 gives the prefix followed by "m12;2".
        StringBuilder sb = new StringBuilder(MessageBlock.prefix);
        sb.Append(id).Append(";").Append((int)type);
        return sb.ToString();
    }

    private IEnumerator AddChatMessageRoutine(string id, MessageBlock.Type type)
    {
        MessageBlock message = UIFactory.GetMessageBlock();
        string messageString = GetMessageDescription(id, type); 
        message.InitWithString(messageString);
        scrollRect.AddChildBottom(message.GetTransform());
        // Yielding UpdateVisuals keeps the returned coroutine running until the block's visual
        // update finishes.
        yield return message.UpdateVisuals();
    }

    private IEnumerator AddChooserRoutine(string description)
    {
        AnswerChooser chooser = UIFactory.GetAnswerChooser();
        // Choosers take a ready description string rather than an id and a type.
        chooser.InitWithString(description);
        scrollRect.AddChildBottom(chooser.GetComponent<RectTransform>());
        yield return chooser.UpdateVisuals();
    }
}
