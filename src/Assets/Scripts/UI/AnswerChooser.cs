/*
 * Builds a grid of answer buttons, two per row, from a list of ids, and saves or restores its
 * state as a description string. InitAndAppear parses a string, builds the rows, grows the height,
 * then fades the buttons in. UpdateVisuals rebuilds and resizes without animation. In Default
 * state a click sends the button's id through EventManager. Kill, or the static KillChooser
 * working on a string, switches to Dead: buttons are disabled and only the chosen one shows its
 * pressed sprite. Init has to run first, since nearly every method uses the cached RectTransform.
 */
using UnityEngine.UI;
using UnityEngine;
using System;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class AnswerChooser : UIElement {
    /// <summary>
    /// Description strings start with this; InitWithString and KillChooser strip its length without
    /// checking for it.
    /// </summary>
    public static readonly string prefix = "chooser_";
    public State state = State.Default;
    public string[] ids;
    public string chosenId;


    /// <summary>
    /// Set only in Init and null until then.
    /// </summary>
    RectTransform cashedTransform;

    /// <summary>
    /// Saved by Hide and restored by Show; if Show runs before any Hide, texts get the default
    /// Color value.
    /// </summary>
    Color hiddenTextColor;

    public enum State {
        Default,
        Dead
    }

    public enum AnswerType {
        Notification = 0
    }

    public void Init() {
        cashedTransform = GetComponent<RectTransform>();
    }


    public RectTransform GetTransform() {
        return cashedTransform;
    }

    /// <summary>
    /// Example: Default with ids {"a","b"} gives "chooser_0;:a:b;", and Dead with chosen "a" gives
    /// "chooser_1;:a:b;a". Empty ids give an empty string.
    /// </summary>
    public override string GetDescriptionString() {
        if(ids.Length == 0)
            return string.Empty;

        StringBuilder sb = new StringBuilder(prefix);
        sb.Append((int)state).Append(";");

        for(int c = 0; c < ids.Length; c++) {
            sb.Append(":");
            sb.Append(ids[c]);
        }

        sb.Append(";");
        if (state == State.Dead)
            sb.Append(chosenId);

        return sb.ToString();
    }

    public override void InitWithString(string descriptionString) {
        descriptionString = descriptionString.Substring(prefix.Length);
        // With "0;:a:b;a", RemoveEmptyEntries yields ["0", ":a:b", "a"], and the colon split of
        // ":a:b" then drops the leading empty entry to give ["a","b"].
        string[] split = descriptionString.Split(new string[1]{";"}, StringSplitOptions.RemoveEmptyEntries);

        state = (State)(int.Parse(split[0]));
        ids = split[1].Split(new string[1]{":"}, StringSplitOptions.RemoveEmptyEntries);
        if (state == State.Dead)
            chosenId = split[2];
    }

    public override Coroutine UpdateVisuals() {
        return StartCoroutine(ApplyParametersRoutine());
    }

    /// <summary>
    /// The string is parsed before the coroutine starts, so ids and state are set when the rows are
    /// built.
    /// </summary>
    public override Coroutine InitAndAppear(string description) {
        InitWithString(description);
        return StartCoroutine(InitAndAppearRoutine(description));
    }

    /// <summary>
    /// Buttons are matched to the chosen id by their GameObject name, which ApplyParameters sets to
    /// the id.
    /// </summary>
    public void Kill(string _chosenId) {
        chosenId = _chosenId;
        state = State.Dead;

        foreach(RectTransform line in cashedTransform) {
            foreach(RectTransform answer in line) {
                Button but = answer.GetComponent<Button>();
                but.enabled = false;
                Image butImage = answer.GetComponent<Image>();
                butImage.sprite = answer.name == chosenId ? but.spriteState.pressedSprite : but.spriteState.disabledSprite;
            }
        }
    }

    /// <summary>
    /// Works on the string alone and keeps split[1] with its leading colon, so "chooser_0;:a:b;"
    /// with "b" becomes "chooser_1;:a:b;b", the same format GetDescriptionString writes for Dead.
    /// </summary>
    public static string KillChooser(string description, string _chosenId) {
        description = description.Substring(prefix.Length);
        string[] split = description.Split(new string[1]{";"}, StringSplitOptions.RemoveEmptyEntries);
        StringBuilder sb = new StringBuilder(prefix);
        sb.Append(((int)State.Dead)).Append(";");
        sb.Append(split[1]).Append(";");  // ids
        sb.Append(_chosenId);
        return sb.ToString();
    }

    public void Hide() {
        // Only the first button's text color is stored, so all texts are restored to that one
        // color.
        bool first = false;
        foreach(RectTransform line in cashedTransform) {
            foreach(RectTransform answer in line) {
                answer.GetComponent<Image>().color = Color.clear;
                Text text = answer.GetComponentInChildren<Text>();
                if(!first) {
                    first = true;
                    hiddenTextColor = text.color;
                }
                text.color = Color.clear;
            }
        }
    }

    public void Show() {
        foreach(RectTransform line in cashedTransform) {
            foreach(RectTransform answer in line) {
                answer.GetComponent<Image>().color = Color.white;
                answer.GetComponentInChildren<Text>().color = hiddenTextColor;
            }
        }
    }


    /// <summary>
    /// The loop runs until childCount reaches zero, so each DestroyChooserLine call has to detach
    /// the row it is given.
    /// </summary>
    Text[] ApplyParameters() {
        while(cashedTransform.childCount > 0) {
            UIFactory.DestroyChooserLine(cashedTransform.GetChild(0) as RectTransform);
        }


        RectTransform chooserLine = null;
        Text[] buttonTexts = new Text[ids.Length];
        for(int c = 0; c < ids.Length; c++) {
            // A new row starts on each even index: five ids give rows of 2, 2 and 1.
            if(c % 2 == 0) {
                chooserLine = UIFactory.GetChooserLine();
                chooserLine.SetParent(cashedTransform, false);
            }

            RectTransform button = UIFactory.GetAnswerButton();
            button.SetParent(chooserLine, false);
            buttonTexts[c] = button.GetComponentInChildren<Text>();
            // Button text comes from the config event; an unknown id logs an error and leaves the
            // text blank.
            DalvovanEventDescriptor eventDescriptor = GameConfigManager.GetEvent(ids[c]);
            if(eventDescriptor != null) {
                buttonTexts[c].text = eventDescriptor.tempText;
            }  else {
                Debug.LogError("No such id in xml (chooser)" + ids[c]);
                buttonTexts[c].text = string.Empty;
            }

            // Copied into a local declared in the loop body, which the click delegate captures.
            string id = ids[c];

            button.name = id;

            if(state == State.Default) {
                button.GetComponent<Button>().onClick.AddListener(delegate() {
                    EventManager.SendChooserEvent(id);
                });
            }  else {
                Button but = button.GetComponent<Button>();
                but.enabled = false;
                button.GetComponent<Image>().sprite = button.name == chosenId ? but.spriteState.pressedSprite : but.spriteState.disabledSprite;
            }
        }
        return buttonTexts;
    }

    IEnumerator InitAndAppearRoutine(string description) {
        Text[] buttonTexts = ApplyParameters();

        List<Image> buttonsImages = new List<Image>();
        foreach(RectTransform line in cashedTransform) {
            foreach(RectTransform button in line) {
                Image image = button.GetComponent<Image>();
                buttonsImages.Add(image);
                image.color = Color.clear;
            }
        }

        // Read before the texts are cleared, so the fade-in can return to it.
        Color targetTextColor = buttonTexts[0].color;
        foreach ( Text text in buttonTexts) {
            text.color = Color.clear;
        }

        // Waits one frame so preferredHeight reflects the new texts.
        yield return null;

        // Stays true while the grow and fade animations run.
        busy = true;

        float maxHeight = 0f;

        for(int c = 0; c < ids.Length; c++) {
            float textHeight = buttonTexts[c].preferredHeight;
            if(maxHeight < textHeight)
                maxHeight = textHeight;
        }

        // Height is the tallest text times the row count plus 100: a tallest text of 40 over 3
        // rows gives 220.
        Vector2 targetSize = new Vector2(cashedTransform.sizeDelta.x, maxHeight * cashedTransform.childCount + (100));
        Vector2 startSize = new Vector2(cashedTransform.sizeDelta.x, cashedTransform.sizeDelta.y);

        float startTime = Time.time;
        float time = 0.4f;
        float delta = 0f;

        cashedTransform.sizeDelta = targetSize;

        // Grows over 0.4 seconds measured with Time.time, so the duration does not depend on frame
        // rate; the assignment after the loop snaps to the exact target.
        while ( delta < time ) {
            float ratio = delta/time;

            cashedTransform.sizeDelta = Vector2.Lerp(
                startSize, targetSize,
                Utils.DynamicRatio(ratio)
            );

            yield return null;
            delta = Time.time - startTime;
        }

        cashedTransform.sizeDelta = targetSize;

        startTime = Time.time;
        time = 0.5f;
        delta = 0f;

        // Fades images to white and texts to their saved color over 0.5 seconds with a cubic
        // ease-in.
        while ( delta < time ) {
            float ratio = delta/time;


            foreach(Image button in buttonsImages) {
                button.color = Color.Lerp(
                    Color.clear, Color.white,
                    Utils.EaseInCubic(ratio)
                );
            }
            foreach(Text text in buttonTexts) {
                text.color = Color.Lerp(
                    Color.clear, targetTextColor,
                    Utils.EaseInCubic(ratio)
                );
            }

            yield return null;
            delta = Time.time - startTime;
        }

        // The last loop ratio is below 1, so final colors are set explicitly.
        foreach(Image button in buttonsImages) {
            button.color = Color.white;
        }
        foreach(Text text in buttonTexts) {
            text.color = targetTextColor;
        }

        busy = false;

    }

    IEnumerator ApplyParametersRoutine() {
        Text[] buttonTexts = ApplyParameters();


        float maxHeight = 0f;
        // Waits until end of frame before reading preferredHeight, then applies the same height
        // formula as the animated path, without animation.
        yield return new WaitForEndOfFrame();
        for(int c = 0; c < ids.Length; c++) {
            float textHeight = buttonTexts[c].preferredHeight;
            if(maxHeight < textHeight)
                maxHeight = textHeight;
        }

        cashedTransform.sizeDelta = new Vector2(cashedTransform.sizeDelta.x, maxHeight * cashedTransform.childCount + (100));
    }


}
