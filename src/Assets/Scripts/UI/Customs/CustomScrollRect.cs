/*
 * Keeps a vertically scrolling chat log whose rows are UIElement objects rebuilt from description
 * strings. Only about contentSize worth of rows stay as live children of the container. Rows
 * scrolled far past either end become strings on topDescriptionPool or bottomDescriptionPool, and
 * UpdateTick turns them back into live rows when the view nears that end. Update drives drag,
 * fling, overscroll clamping and an elastic snap-back, while coroutines animate new rows in,
 * optionally behind a typing placeholder kept as the last child. Init must run before any other
 * call, since it creates the pools and finds the child transforms.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CustomScrollRect : MonoBehaviour
{
    /// <summary>
    /// Default means at rest, where UpdateTick may start a snap-back; AddingElement makes new drags
    /// be ignored while a row animates in, and cashedState holds the state to return to afterwards.
    /// </summary>
    private enum DragState
    {
        Default,
        Drag,
        Inertia,
        AddingElement
    }

    private enum TargetEnd
    {
        Top,
        Bottom
    }

    /// <summary>
    /// Shown while a placeholder chooser holding the typing animation sits at the bottom of the
    /// container.
    /// </summary>
    private enum TypingAnimationState
    {
        Hidden,
        Shown
    }
    
    /// <summary>
    /// Vertical gap between rows; GetCurrentHeight counts one per row after the first.
    /// </summary>
    public float indent = 10.0f;
    /// <summary>
    /// How far, in container units, the view may be pulled past either end before being clamped;
    /// also the margin that triggers restoring and removing rows.
    /// </summary>
    public float maxOverIndent = 200.0f;
    /// <summary>
    /// Reference height used to turn finger movement in screen pixels into container units, and
    /// part of contentSize.
    /// </summary>
    public float screenHeight = 2048.0f;

    /// <summary>
    /// Rows above the live ones, oldest at index 0; the last entry is the row just above the first
    /// live row.
    /// </summary>
    List<string> topDescriptionPool;
    /// <summary>
    /// Rows below the live ones; index 0 is the newest event and the last entry is the row just
    /// below the last live row.
    /// </summary>
    List<string> bottomDescriptionPool;

	RectTransform container;
    RectTransform cashedTransform;
    GameObject typingAnimation;

    /// <summary>
    /// Height of the window of live rows; once the rows total more than this, rows far off screen
    /// are moved into the pools.
    /// </summary>
    float contentSize;
    DragState dragState;
    Vector2 dragStartPoint;
    Vector2 startPosition;
    Vector2 lastPosition;
    /// <summary>
    /// Finger position from the frame before lastPosition, so StopDrag can measure the last
    /// movement.
    /// </summary>
    Vector2 bufferPosition;
    /// <summary>
    /// Fling speed in screen pixels per second; positive values lower the container's y.
    /// </summary>
    float inertia;
    IEnumerator returningRoutine;
    IEnumerator typingAnimationRoutine;
    TypingAnimationState typingAnimationState = TypingAnimationState.Hidden;
    /// <summary>
    /// Row currently being animated in, kept so AbortAnimation can destroy it.
    /// </summary>
    public UIElement addingElement;
    IEnumerator addingRoutine;
    /// <summary>
    /// State saved when an add starts and restored when it ends; StopDrag sets it to Default if the
    /// finger is lifted during the add.
    /// </summary>
    DragState cashedState;

    /// <summary>
    /// True while RestoreElementToFlowRoutine waits on a row's visuals, so UpdateTick does not
    /// start a second restore meanwhile.
    /// </summary>
    bool restoring = false;

    /// <summary>
    /// Placeholder chooser holding the typing animation, kept as the last child; new rows are
    /// inserted above it.
    /// </summary>
    AnswerChooser presentingChooser;

    /// <summary>
    /// Creates the pools, finds the scrollRect and typingAnimation children and hooks BeginDrag and
    /// EndDrag on this object's EventTrigger; the drag start reads InputManager's position rather
    /// than the event data. contentSize adds the parent's height to screenHeight, e.g. 2048 + 300 =
    /// 2348.
    /// </summary>
    public void Init()
    {
        topDescriptionPool = new List<string>();
        bottomDescriptionPool = new List<string>();

        cashedTransform = GetComponent<RectTransform>();
        container = cashedTransform.FindChild("scrollRect") as RectTransform;
        typingAnimation = cashedTransform.FindChild("typingAnimation").gameObject;
        typingAnimation.SetActive(false);

        var trigger = GetComponent<EventTrigger>();
        var entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.BeginDrag;
        entry.callback.AddListener((eventData) => { StartDrag(InputManager.instance.screenPosition); });
        trigger.triggers.Add(entry);

        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.EndDrag;
        entry.callback.AddListener((eventData) => { StopDrag(); });
        trigger.triggers.Add(entry);

        contentSize = screenHeight + (container.parent as RectTransform).sizeDelta.y;
    }

    /// <summary>
    /// Places a row below the last live row: with rows of 100 and 50 and indent 10 the current
    /// height is 160, so the new row goes to y = -170. Its own height is counted if it is already a
    /// child; AddAnimatedRoutine zeroes it before calling.
    /// </summary>
    public void AddChildBottom(RectTransform child)
    {
        float childPosition = GetCurrentHeight();
        if (container.childCount > 0)
        {
            childPosition += indent;
        }

        // A row already in the container is moved to the end instead of being reparented.
        if (child.parent == container)
        {
            child.SetAsLastSibling();
        }
        else
        {
            child.SetParent(container, false);
        }

        // With the typing placeholder present, the new row takes the slot just above it: its
        // offset is pulled up by the placeholder's height and its sibling index is set to just
        // before the placeholder.
        if (presentingChooser != null && child != presentingChooser.GetTransform()) {
            childPosition -= presentingChooser.GetTransform().sizeDelta.y;
            child.SetSiblingIndex(container.childCount - 2);;
        }

        child.anchoredPosition = new Vector2(0.0f, -childPosition);
    }

    /// <summary>
    /// Places a row above the first live row, then Shift moves every row down and the container up
    /// by the same amount, so nothing moves on screen; a 120-high row with indent 10 starts at y =
    /// 130 and is shifted to 0.
    /// </summary>
    public void AddChildTop(RectTransform child)
    {
        float childPosition = child.sizeDelta.y;

        if (container.childCount > 0)
        {
            childPosition += indent;
        }

        child.SetParent(container, false);
        child.SetAsFirstSibling();
        child.anchoredPosition = new Vector2(0.0f, childPosition);
        Shift(childPosition);
    }

    /// <summary>
    /// Keeps the enumerator so AbortAnimation can stop this add.
    /// </summary>
    public Coroutine AddAnimated(string description)
    {
        addingRoutine = AddAnimatedRoutine(description);
        return StartCoroutine(addingRoutine);
    }

    /// <summary>
    /// Appends to the hidden top history; entries go in chronological order before
    /// FillScreenFromPool.
    /// </summary>
    public void AddToPool(string description)
    {
        topDescriptionPool.Add(description);
    }

    /// <summary>
    /// Builds live rows from the newest pooled entries upward until the window is filled.
    /// </summary>
    public Coroutine FillScreenFromPool()
    {
        return StartCoroutine(FillScreenRoutine());
    }

    /// <summary>
    /// Sets the container's y to the total row height, the resting position that shows the newest
    /// row.
    /// </summary>
    public void InstantScrollDown()
    {
        container.anchoredPosition = new Vector2(0.0f, GetCurrentHeight());
    }

    /// <summary>
    /// Marks the newest chooser as answered with chosenId: if rows are pooled below, index 0 is the
    /// newest event and its string is rewritten; otherwise the last live row is used if it has an
    /// AnswerChooser.
    /// </summary>
    public void KillCurrentChooser(string chosenId)
    {
		if (bottomDescriptionPool.Count > 0)
        {
            string lastEvent = bottomDescriptionPool[0];
            if (lastEvent.StartsWith(AnswerChooser.prefix))
            {
                bottomDescriptionPool[0] = AnswerChooser.KillChooser(lastEvent, chosenId);
			}
        }
        else if (container.childCount > 0)
        {
            AnswerChooser chooser = container.GetChild(container.childCount - 1).GetComponent<AnswerChooser>();
            if (chooser != null)
            {
                chooser.Kill(chosenId);
            }
        }
    }

    /// <summary>
    /// True when the newest pooled row below is a Service message; the type is the second ';'
    /// field, e.g. "message_x;3" splits into "message_x" and "3". Live rows are not checked, so
    /// with an empty bottom pool this returns false.
    /// </summary>
    public bool BusyMessageAtTheEnd()
    {
        if (bottomDescriptionPool.Count > 0)
        {
            string description = bottomDescriptionPool[0];
            if (description.StartsWith(MessageBlock.prefix))
            {
                string[] info = description.Split(new[] {";"}, System.StringSplitOptions.RemoveEmptyEntries);
                return (int.Parse(info[1]) == (int)MessageBlock.Type.Service);
            }   
        }
        return false;
    }

    /// <summary>
    /// Newest row's description: bottom pool index 0 first, otherwise the last live row skipping
    /// the typing placeholder; empty when neither exists.
    /// </summary>
    public string GetLastEventDescription()
    {
        if (bottomDescriptionPool.Count > 0)
        {
            return bottomDescriptionPool[0];
        }
        else if (container.childCount > (presentingChooser == null ? 0 : 1))
        {
            return container.GetChild(container.childCount - (presentingChooser == null ? 1 : 2)).GetComponent<UIElement>().GetDescriptionString();
        }
        else
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Searches newest to oldest for a description containing the message prefix: the bottom pool
    /// from index 0, then live rows backward from the last non-placeholder. If none matches, the
    /// last description inspected is returned, which may be a non-message or empty.
    /// </summary>
    public string GetLastMessageDescription()
    {
        int index = 0;
        string description = string.Empty;
        while (index < bottomDescriptionPool.Count && !description.Contains(MessageBlock.prefix))
        {
            description = bottomDescriptionPool[index];
            index += 1;
        }
        if (description.Contains(MessageBlock.prefix))
        {
            return description;
        }
        index = container.childCount - (presentingChooser == null ? 1 : 2);
        while (index >= 0 && !description.Contains(MessageBlock.prefix))
        {
            description = container.GetChild(index).GetComponent<UIElement>().GetDescriptionString();
            index -= 1;
        }
        return description;
    }

    /// <summary>
    /// Drops the newest event: from the bottom pool if any, otherwise by detaching the last
    /// non-placeholder row; the other rows keep their positions.
    /// </summary>
    public void RemoveLastEvent()
    {
        if (bottomDescriptionPool.Count > 0)
        {
            bottomDescriptionPool.RemoveAt(0);
        }
        else if (container.childCount > (presentingChooser == null ? 0 : 1))
        {
            container.GetChild(container.childCount - (presentingChooser == null ? 1 : 2)).SetParent(null, false);
        }
    }

    /// <summary>
    /// Joins the whole log in chronological order, one line per row: the top pool from oldest, live
    /// rows top to bottom without the placeholder, then the bottom pool reversed so index 0, the
    /// newest, comes last.
    /// </summary>
    public string GetChatDescription()
    {
        StringBuilder builder = new StringBuilder();
        foreach (var description in topDescriptionPool)
        {
            builder.Append(description).Append("\n");
        }
        for (int index = 0; index < container.childCount; ++index)
        {
             UIElement element = container.GetChild(index).GetComponent<UIElement>();
             if (element != presentingChooser)
             {
                builder.Append(element.GetDescriptionString()).Append("\n");
             }
        }
        for (int index = bottomDescriptionPool.Count - 1; index >= 0; --index)
        {
            builder.Append(bottomDescriptionPool[index]).Append("\n");
        }
        return builder.ToString();
    }

    /// <summary>
    /// Fades the object tagged loadingMask from white to clear over 0.5 s, then deactivates it.
    /// </summary>
    public Coroutine HideMask()
    {
        return StartCoroutine(HideMaskRoutine());
    }

    /// <summary>
    /// Acts only during an add: stops the add routine, restores the saved state, destroys the row
    /// being added and removes the typing placeholder with the animation it holds.
    /// </summary>
    public void AbortAnimation()
    {
        if (dragState == DragState.AddingElement)
        {
            if (addingRoutine != null)
            {
                StopCoroutine(addingRoutine);
                addingRoutine = null;
                dragState = cashedState;
            }
            if (addingElement != null)
            {
                UIFactory.DestroyElement(addingElement.GetComponent<RectTransform>());
            }
            if (presentingChooser != null)
            {
                typingAnimation.SetActive(false);
                typingAnimation.GetComponent<RectTransform>().SetParent(null, false);
                UIFactory.DestroyElement(presentingChooser.GetTransform());
                presentingChooser = null;
                typingAnimationState = TypingAnimationState.Hidden;
            }
        }
    }

    /// <summary>
    /// Adds one row at the bottom with an animation. A message description is split after the
    /// prefix into text id and type; a Default message first shows the typing placeholder and waits
    /// 0.01 s per character of the localized text, so 150 characters wait 1.5 s, while other types
    /// first hide a shown placeholder. A chooser description reuses the placeholder as the chooser
    /// when there is one.
    /// </summary>
    IEnumerator AddAnimatedRoutine(string description)
    {
        // A running snap-back would keep moving the container against the scroll-down below, so it
        // is stopped.
        if (returningRoutine != null)
        {
            StopCoroutine(returningRoutine);
            returningRoutine = null;
        }

        // AddingElement makes StartDrag ignore touches and keeps UpdateTick from removing rows
        // until the add ends.
        cashedState = dragState;
        dragState = DragState.AddingElement;

        UIElement element = null;
        if (description.StartsWith(MessageBlock.prefix))
        {
            element = UIFactory.GetMessageBlock();
            string[] info = description.Substring(MessageBlock.prefix.Length).Split(new[] {";"}, System.StringSplitOptions.RemoveEmptyEntries);
            if (int.Parse(info[1]) == (int)MessageBlock.Type.Default)
            {
                if (typingAnimationState == TypingAnimationState.Hidden)
                {
                    yield return StartCoroutine(ShowTypingAnimationRoutine());
                }
                yield return new WaitForSeconds(LocalizationManager.GetString(info[0]).Length * 0.01f);
            }
            else if (typingAnimationState == TypingAnimationState.Shown)
            {
                yield return StartCoroutine(HideTypingAnimationRoutine());
            }
            addingElement = element;
            RectTransform elementTransform = element.GetComponent<RectTransform>();
            // Starts at zero height so AddChildBottom does not count it and the appear animation
            // grows it from nothing.
            elementTransform.sizeDelta = new Vector2(elementTransform.sizeDelta.x, 0);
            AddChildBottom(elementTransform);

            element.InitAndAppear(description);

            // The message's appear routine sets busy only after its own first yield, so one frame
            // passes before busy is polled.
            yield return null;

            while (element.busy)
            {
                if (presentingChooser != null)
                {
                    // Keeps the placeholder just below the growing message by placing its top at
                    // the total height minus its own height.
                    presentingChooser.GetTransform().anchoredPosition = new Vector2(0, -GetCurrentHeight() + presentingChooser.GetTransform().sizeDelta.y);
                }
                InstantScrollDown();
                yield return null;
            }
        }
        else if (description.StartsWith(AnswerChooser.prefix))
        {
            if (presentingChooser != null)
            {
                // The placeholder becomes the real chooser, so it is not destroyed; only the
                // typing animation is detached from it below.
                element = presentingChooser;
            }
            else
            {
                element = UIFactory.GetAnswerChooser();
                RectTransform elementTransform = element.GetComponent<RectTransform>();
                elementTransform.sizeDelta = new Vector2(elementTransform.sizeDelta.x, 0);
                AddChildBottom(elementTransform);
            }

            typingAnimation.GetComponent<RectTransform>().SetParent(null, false);
            typingAnimation.SetActive(false);
            addingElement = element;
            element.InitAndAppear(description);

            yield return null;

            while (element.busy)
            {
                InstantScrollDown();
                yield return null;
            }
			// Any placeholder is now the chooser itself, so only the reference is cleared.
			typingAnimationState = TypingAnimationState.Hidden;
            presentingChooser = null;
        }

		// Returns to the saved state, which StopDrag may have set to Default during the add.
		dragState = cashedState;
        addingRoutine = null;
        addingElement = null;
    }

    /// <summary>
    /// Pops from the end of the top pool, newest first, stacking each row above the previous until
    /// the rows reach contentSize or the pool empties. Each row is parented and sized through
    /// UpdateVisuals before AddChildTop, so placement uses its measured height; afterwards any
    /// snap-back is cancelled and the view jumps to the bottom.
    /// </summary>
    IEnumerator FillScreenRoutine()
    {
        while (topDescriptionPool.Count > 0 && GetCurrentHeight() < contentSize)
        {
            string description = topDescriptionPool[topDescriptionPool.Count - 1];
            topDescriptionPool.RemoveAt(topDescriptionPool.Count - 1);

            UIElement element = null;
            if (description.StartsWith(MessageBlock.prefix))
            {
                element = UIFactory.GetMessageBlock();
            }
            else if (description.StartsWith(AnswerChooser.prefix))
            {
                element = UIFactory.GetAnswerChooser();
            }
            RectTransform elementTransform = element.GetComponent<RectTransform>();
            elementTransform.SetParent(container, false);
            element.InitWithString(description);
            yield return element.UpdateVisuals();
            AddChildTop(elementTransform);
        }
        if (returningRoutine != null)
        {
            StopCoroutine(returningRoutine);
            returningRoutine = null;
        }
        InstantScrollDown();
    }

    IEnumerator HideMaskRoutine()
    {
        Image mask = GameObject.FindGameObjectWithTag("loadingMask").GetComponent<Image>();
        float startTime = Time.time; 
        float delta = 0.0f;
        float time = 0.5f;
        while (delta < time)
        {
            float ratio = delta / time;
            mask.color = Color.LerpUnclamped(Color.white, Color.clear, Utils.EaseInCubic(ratio));
            yield return null;
            delta = Time.time - startTime;
        }
        mask.gameObject.SetActive(false);
    }

    /// <summary>
    /// Turns the last entry of the chosen pool back into a live row. Parenting appends it as the
    /// last child and it is sized first, so in the bottom case GetCurrentHeight already includes it
    /// and its indent: with 250 of rows and a 40-high row the height is 300 and the row goes to y =
    /// -(300 - 40 - 10 + 10) = -260. The top case mirrors AddChildTop.
    /// </summary>
    IEnumerator RestoreElementToFlowRoutine(TargetEnd targetEnd)
    {
        restoring = true;
        List<string> targetPool = (targetEnd == TargetEnd.Top ? topDescriptionPool : bottomDescriptionPool);
        string description = targetPool[targetPool.Count - 1];
        targetPool.RemoveAt(targetPool.Count - 1);

        UIElement element = null;
        if (description.StartsWith(MessageBlock.prefix))
        {
            element = UIFactory.GetMessageBlock();
        }
        else if (description.StartsWith(AnswerChooser.prefix))
        {
            element = UIFactory.GetAnswerChooser();
        }
        RectTransform elementTransform = element.GetComponent<RectTransform>();
        elementTransform.SetParent(container, false);
        element.InitWithString(description);
        yield return element.UpdateVisuals();

        if (targetEnd == TargetEnd.Top)
        {
            float childPosition = elementTransform.sizeDelta.y;
            if (container.childCount > 0)
            {
                childPosition += indent;
            }
            elementTransform.SetAsFirstSibling();
            elementTransform.anchoredPosition = new Vector2(0.0f, childPosition);
            Shift(childPosition);
        }
        else
        {
            float childPosition = GetCurrentHeight() - elementTransform.sizeDelta.y - indent;
            if (container.childCount > 0)
            {
                childPosition += indent;
            }
            elementTransform.anchoredPosition = new Vector2(0.0f, -childPosition);
        }

        restoring = false;
    }

    /// <summary>
    /// Turns the first or last live row into a string on the matching pool and destroys it;
    /// removing the top row shifts the rest up by its height plus indent so the view does not jump.
    /// </summary>
    void RemoveElementFromFlow(TargetEnd targetEnd)
    {
        RectTransform child = container.GetChild(targetEnd == TargetEnd.Top ? 0 : container.childCount - 1) as RectTransform;
        float height = child.sizeDelta.y;
        string description = child.GetComponent<UIElement>().GetDescriptionString();
        (targetEnd == TargetEnd.Top ? topDescriptionPool : bottomDescriptionPool).Add(description);
        UIFactory.DestroyElement(child);
        if (targetEnd == TargetEnd.Top)
        {
            Shift(-height - indent);
        }
    }

    /// <summary>
    /// Row heights plus one indent between each pair, e.g. heights 100, 50 and 80 with indent 10
    /// give 250. With no rows the indent term is -10 and is skipped, giving 0.
    /// </summary>
    float GetCurrentHeight()
    {
        float current = 0.0f;
        foreach (RectTransform child in container)
        {
            current += child.sizeDelta.y;
        }
        float indentSummary = indent * (container.childCount - 1);
        if (indentSummary > 0.0f)
        {
            current += indentSummary;
        }
        return current;
    }

    /// <summary>
    /// Moves every row down by amount and the container up by the same, leaving the screen
    /// unchanged; during a drag startPosition moves too so the finger stays on the same content.
    /// </summary>
    void Shift(float amount)
    {
        Vector2 shift = new Vector2(0.0f, amount);
        foreach (RectTransform child in container)
        {
            child.anchoredPosition -= shift;
        }
        container.anchoredPosition += shift;
        if (dragState == DragState.Drag)
        {
            startPosition += shift;
        }
    }

    /// <summary>
    /// Ignored during an add. Records where the finger and container started and stops any
    /// snap-back so it does not fight the drag.
    /// </summary>
    void StartDrag(Vector2 position)
    {
        if (dragState == DragState.AddingElement)
        {
            return;
        }
        dragStartPoint = position;
        startPosition = container.anchoredPosition;
        dragState = DragState.Drag;

        if (returningRoutine != null)
        {
            StopCoroutine(returningRoutine);
            returningRoutine = null;
        }
    }

    /// <summary>
    /// During an add only the saved state changes, so the add ends at rest. Otherwise a fling
    /// starts from the last frame's movement: a 5-pixel upward move since bufferPosition gives
    /// inertia -500, moving the container up 500 units per second.
    /// </summary>
    void StopDrag()
    {
        if (dragState == DragState.AddingElement)
        {
            cashedState = DragState.Default;
            return;
        }
        dragState = DragState.Inertia;
        inertia = -1000 * (InputManager.instance.screenPosition - bufferPosition).y / 10.0f;
    }

	void Update()
	{
		UpdateTick ();
	}

    /// <summary>
    /// Stops the add, fill, restore and snap-back routines along with the object.
    /// </summary>
    void OnDestroy()
    {
        StopAllCoroutines();
    }

    /// <summary>
    /// Only the End phase is handled, as a drag stop; other phases are ignored.
    /// </summary>
    void InputHandler(InputManager.InputPhase inputPhase)
    {
        switch (inputPhase)
        { 
            case InputManager.InputPhase.End:
                StopDrag();
            break;
        }
    }

	void UpdateTick()
	{
        // Measured before the container moves this frame, and used for every check below.
        float currentHeight = GetCurrentHeight();

        switch (dragState)
        {
            case DragState.Drag:
                {
                    bufferPosition = lastPosition;
                    // Scales the drag from screen pixels to container units: with screenHeight
                    // 2048 and a 1024-pixel screen, a 100-pixel drag moves 200 units.
                    Vector2 dragDelta = InputManager.instance.screenPosition - dragStartPoint;
                    container.anchoredPosition = startPosition + new Vector2(0.0f, dragDelta.y * screenHeight / Screen.height);
                    lastPosition = InputManager.instance.screenPosition;
                }
                break;
            case DragState.Inertia:
                {
                    container.anchoredPosition += new Vector2(0.0f, -inertia * Time.deltaTime);
                    // Beyond the rest range the fling is halved each frame instead of cut by 5%,
                    // and it stops once its size drops below 15.
                    if (CheckOverUp() || CheckOverDown())
                    {
                        inertia *= 0.5f;
                    }
                    else
                    {
                        inertia *= 0.95f;
                    }
                    if (Mathf.Abs(inertia) < 15.0f)
                    {
                        dragState = DragState.Default;
                    }
                }
                break;
        }

        // Clamping and recycling run only while dragging, flinging or adding. The y is held within
        // maxOverIndent of its rest range, which runs from min(currentHeight, contentSize) up to
        // currentHeight.
        if (dragState != DragState.Default)
        {
            // over scroll indent check
            if (container.anchoredPosition.y > currentHeight + maxOverIndent)
            {
                container.anchoredPosition = new Vector2(container.anchoredPosition.x, currentHeight + maxOverIndent);
            }
            else if (currentHeight < contentSize)
            {
                if (container.anchoredPosition.y < currentHeight - maxOverIndent)
                {
                    container.anchoredPosition = new Vector2(container.anchoredPosition.x, currentHeight - maxOverIndent);
                }
            }
            else if (container.anchoredPosition.y < contentSize - maxOverIndent)
            {
                container.anchoredPosition = new Vector2(container.anchoredPosition.x, contentSize - maxOverIndent);
            }

            // overflow flow check
            if (currentHeight > contentSize && !restoring)
            {
                // Restoring comes before removal and at most one restore starts per frame: a
                // pooled top row returns when the view is within maxOverIndent of contentSize, a
                // pooled bottom row when within maxOverIndent of the bottom.
                if (topDescriptionPool.Count > 0)
                {
                    if (container.anchoredPosition.y < contentSize + maxOverIndent)
                    {
                        StartCoroutine(RestoreElementToFlowRoutine(TargetEnd.Top));
                        return;
                    }
                }

                if (bottomDescriptionPool.Count > 0)
                {
                    if (container.anchoredPosition.y > currentHeight - maxOverIndent)
                    {
                        StartCoroutine(RestoreElementToFlowRoutine(TargetEnd.Bottom));
                        return;
                    }
                }

                // Removal needs more than two rows and measures against the second and
                // second-to-last rows, so one spare row stays beyond each edge. yLimitTop is the
                // distance from the container top to the bottom of the second row; yLimitBottom is
                // from the top of the second-to-last row to the content bottom. At most one row is
                // removed per frame.
                if (dragState != DragState.AddingElement && container.childCount > 2)
                {
                    RectTransform firstChild = container.GetChild(1) as RectTransform;
                    RectTransform lastChild = container.GetChild(container.childCount - 2) as RectTransform;
                    float yLimitTop = -firstChild.anchoredPosition.y + firstChild.sizeDelta.y;
                    float yLimitBottom = currentHeight + lastChild.anchoredPosition.y;
                    if (container.anchoredPosition.y > contentSize + yLimitTop + maxOverIndent)
                    {
                        RemoveElementFromFlow(TargetEnd.Top);
                    }
                    else if (container.anchoredPosition.y - currentHeight + yLimitBottom < -maxOverIndent)
                    {
                        RemoveElementFromFlow(TargetEnd.Bottom);
                    }
                }
            }
        }
        else if (returningRoutine == null)
        {
            // At rest and outside the range, an elastic snap-back starts: past the bottom it
            // returns to currentHeight, past the top to the lower of currentHeight and
            // contentSize.
            if (CheckOverUp())
            {
                returningRoutine = ReturnRoutine(container.anchoredPosition, new Vector2(0.0f, currentHeight));
            }
            else if (CheckOverDown())
            {
                returningRoutine = ReturnRoutine(container.anchoredPosition, new Vector2(0.0f, currentHeight < contentSize ? currentHeight : contentSize));
            }
            if (returningRoutine != null)
            {
                StartCoroutine(returningRoutine);
            }
        }
	}

    /// <summary>
    /// True when scrolled past the newest row.
    /// </summary>
    bool CheckOverUp()
    {
        return container.anchoredPosition.y > GetCurrentHeight();
    }

    /// <summary>
    /// True when the container is below its lowest rest position: currentHeight for short content,
    /// contentSize once the rows exceed the window.
    /// </summary>
    bool CheckOverDown()
    {
        float currentHeight = GetCurrentHeight();
        if (currentHeight < contentSize)
        {
            return container.anchoredPosition.y < currentHeight;
        }
        else
        {
            return container.anchoredPosition.y < contentSize;
        }
    }

    /// <summary>
    /// Adds a placeholder chooser at the bottom with the typing animation inside and grows it from
    /// 0 to 200 units over 0.5 s, scrolling down every frame; it stays as presentingChooser until
    /// hidden or reused by a chooser add.
    /// </summary>
    IEnumerator ShowTypingAnimationRoutine()
    {
        typingAnimationState = TypingAnimationState.Shown;
        typingAnimation.SetActive(true);
        presentingChooser = UIFactory.GetAnswerChooser();
        RectTransform chooserTransform = presentingChooser.GetTransform();
        RectTransform typingAnimationTransform = typingAnimation.GetComponent<RectTransform>();
        typingAnimationTransform.SetParent(chooserTransform, false);
        AddChildBottom(chooserTransform);
        Vector2 startSize = new Vector2(chooserTransform.sizeDelta.x, 0.0f);
        Vector2 targetSize = new Vector2(chooserTransform.sizeDelta.x, 200.0f);

        float startTime = Time.time; 
        float delta = 0.0f;
        float time = 0.5f;

        while (delta < time)
        {
            float ratio = delta / time;
            chooserTransform.sizeDelta = Vector2.Lerp(startSize, targetSize, Utils.DynamicRatio(ratio));
            InstantScrollDown();
            yield return null;
            delta = Time.time - startTime;
        }

        chooserTransform.sizeDelta = targetSize;
        typingAnimationRoutine = null;
    }

    /// <summary>
    /// Shrinks the placeholder to zero over 0.5 s, then detaches the typing animation, destroys the
    /// placeholder and marks the animation hidden.
    /// </summary>
    IEnumerator HideTypingAnimationRoutine()
    {
        float startTime = Time.time; 
        float delta = 0.0f;
        float time = 0.5f;

        RectTransform chooserTransform = presentingChooser.GetComponent<RectTransform>();
        Vector2 startSize = chooserTransform.sizeDelta;
        Vector2 targetSize = new Vector2(startSize.x, 0.0f);

        while (delta < time)
        {
            float ratio = delta / time;
            chooserTransform.sizeDelta = Vector2.Lerp(startSize, targetSize, Utils.DynamicRatio(ratio));
            yield return null;
            delta = Time.time - startTime;
        }
        
        typingAnimation.SetActive(false);
        typingAnimation.GetComponent<RectTransform>().SetParent(null, false);
        UIFactory.DestroyElement(presentingChooser.GetTransform());
        presentingChooser = null;
        typingAnimationState = TypingAnimationState.Hidden;
    }

    /// <summary>
    /// Moves the container to the target over 1 s with an elastic ease; LerpUnclamped lets it
    /// overshoot, and the end snaps exactly. Clearing returningRoutine lets UpdateTick start
    /// another. The startPosition parameter hides the drag field of the same name.
    /// </summary>
    IEnumerator ReturnRoutine(Vector2 startPosition, Vector2 targetPosition)
    {
        float startTime = Time.time; 
        float delta = 0.0f;
		float time = 1.0f;

        while (delta < time)
        {
            float ratio = delta / time;
            container.anchoredPosition = Vector2.LerpUnclamped(startPosition,  targetPosition, Utils.EaseElastic(ratio));
            yield return null;
            delta = Time.time - startTime;
        }
        container.anchoredPosition = targetPosition;
        returningRoutine = null;
    }
}
