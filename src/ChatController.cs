/*
 * Shows a scrolling chat made of message blocks, a typing indicator and answer choosers, all
 * placed as children of this RectTransform and kept between its first and last children. A message
 * can appear at once or be revealed by a coroutine: the typing indicator shows first, then the
 * block grows and fades in. Answer choosers send the chosen id through EventManager and are later
 * frozen or destroyed through the shared currentChooser field. While the parent ScrollRect moves,
 * children far off screen are deactivated and their height is moved into top or bottom padding
 * blocks, so the layout keeps its size.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System;
using System.Collections.Generic;

public class ChatController : MonoBehaviour{

	/// <summary>
	/// The numbers can come from event strings, where AddDeadChatEvent parses them with int.Parse.
	/// Any value other than Default picks its own prefab in CreateMessage and puts brackets around
	/// the text.
	/// </summary>
	public enum MessageType{
		Default = 0,
		Fail = 1,
		Success = 2,
		Service = 3
	}
		
	/// <summary>
	/// Tells HideFromFlow and ReturnToFlow which padding block takes the height of a hidden child.
	/// </summary>
	private enum FlowEnd
	{
		Top,
		Bottom
	}

	private RectTransform chatFlow;
	private GameObject currentChooser;
	private RectTransform typingAnimation;
	/// <summary>
	/// Padding blocks whose preferredHeight stands in for the hidden children above and below the
	/// view.
	/// </summary>
	private LayoutElement paddingBlockTop;
	private LayoutElement paddingBlockBottom;
	private float spacing;
	/// <summary>
	/// Scales only the height moved into and out of the bottom padding. The same factor is used in
	/// both directions, so a hide followed by a return cancels out.
	/// </summary>
	private float magicK = 0.85f;
	private ScrollRect scrollRect;
	/// <summary>
	/// Set when the application resumes. The next frame of a ChatMessageRoutine reveal clears it
	/// and jumps to the final state.
	/// </summary>
	private bool skipRoutine;

	private void Awake() {
		Init ();
		scrollRect = transform.parent.GetComponent<ScrollRect> ();
	}

	/// <summary>
	/// Culling runs only while the scroll is moving faster than 1 unit per second vertically, so an
	/// idle chat is not scanned every frame.
	/// </summary>
	private void Update() {
		if (Mathf.Abs (scrollRect.velocity.y) > 1) {
			UpdateChatFlow ();
		}
			
	}

	public void EnableScrolling() {
		scrollRect.enabled = true;
	}

	public void DisableScrolling() {
		scrollRect.enabled = false;
	}

	public void UpdateChatFlow() {
		// Index 0 and the last index are skipped. AddToChatFlow always inserts before the last
		// child, so the padding blocks at the two ends are never culled.
		for (int i = 1; i < chatFlow.childCount - 1; i++) {
			Transform child = chatFlow.GetChild (i);
			if (child.gameObject.activeSelf) {
				// Active children are hidden beyond ±8 in world y, and inactive ones return only
				// inside ±7. The gap stops a child from toggling every frame: at y = 7.5 an active
				// child stays active and a hidden one stays hidden.
				if (child.position.y > 8f) {
					HideFromFlow (child.GetComponent<RectTransform> (), FlowEnd.Top);
				} else if (child.position.y < -8f){
					HideFromFlow (child.GetComponent<RectTransform> (), FlowEnd.Bottom);
				}
			} else {
				if (child.position.y < 7f) {
					if (child.position.y > -7f) {
						// The sign of y picks the padding block: a child above the centre takes
						// its height back from the top block, one below from the bottom block.
						ReturnToFlow (child.GetComponent<RectTransform> (), child.position.y > 0 ? FlowEnd.Top : FlowEnd.Bottom );
					}
				}
			}
		}
	}

	public IEnumerator UpdateChatFlowRoutine() {
		if (GlobalStat.initialized) {
			// Spreads one culling pass over frames with at most about 30 yields. For example, 95
			// children give a step of 95/30+1 = 4, so it yields at i = 4, 8, … 92, which is 23
			// frames.
			int dalvovanStep = chatFlow.childCount / 30 + 1;
			for (int i = 1; i < chatFlow.childCount - 1; i++) {
				if (i % dalvovanStep == 0) {
					yield return null;
				}
				Transform child = chatFlow.GetChild (i);
				if (child.gameObject.activeSelf) {
					if (child.position.y > 8f) {
						HideFromFlow (child.GetComponent<RectTransform> (), FlowEnd.Top);
					} else if (child.position.y < -8f) {
						HideFromFlow (child.GetComponent<RectTransform> (), FlowEnd.Bottom);
					}
				} else {
					if (child.position.y < 7f) {
						if (child.position.y > -7f) {
							ReturnToFlow (child.GetComponent<RectTransform> (), child.position.y > 0 ? FlowEnd.Top : FlowEnd.Bottom );
						}
					}
				}
			}
		}
	}

	private void Init() {
		chatFlow = GetComponent<RectTransform> ();
		// The indicator is created hidden and has no parent until AddToChatFlow places it in the
		// chat.
		typingAnimation = Instantiate (Resources.Load<GameObject> ("Prefabs/Effects/typingAnimation")).GetComponent<RectTransform>();
		typingAnimation.gameObject.SetActive (false);
		paddingBlockBottom = transform.FindChild ("paddingBlockBottom").GetComponent<LayoutElement> ();
		paddingBlockTop = transform.FindChild ("paddingBlockTop").GetComponent<LayoutElement> ();
		// Each hidden child also takes the spacing on both sides, so this value feeds the height
		// used by HideFromFlow and ReturnToFlow.
		spacing = transform.GetComponent<VerticalLayoutGroup> ().spacing;
	}

	public void AddDeadChatEvent(string eventString) {
		// With two or more parts split on delimiter0, every part but the last is an event id and
		// the last is the chosen id, which gives a frozen chooser. With one part, the text may
		// carry a MessageType number after delimiter1. int.Parse throws if that part is not an
		// integer.
		string[] strings = eventString.Trim().Split(new string[]{ServiceSymbols.delimiter0}, System.StringSplitOptions.RemoveEmptyEntries);
		if (strings.Length > 1) {
			var dalvovanEvents = new DalvovanEventDescriptor[strings.Length - 1];
			for (int i = 0; i < strings.Length - 1; i++) {
				dalvovanEvents [i] = GameConfigManager.GetEvent (strings [i]);
			}
			MakeDeadChooser (dalvovanEvents, strings [strings.Length - 1]);
		} else {
			if (eventString.Contains (ServiceSymbols.delimiter1)) {
				// Removes delimiter0 and then splits on delimiter1. split[0] is the message text
				// and split[1] is the type number.
				string[] split = eventString.Trim().Replace(ServiceSymbols.delimiter0, string.Empty).Split (new string[]{ ServiceSymbols.delimiter1 }, System.StringSplitOptions.RemoveEmptyEntries);
				AddChatMessage (split [0], (MessageType)int.Parse (split [1]));
			} else {
				AddChatMessage (eventString.Trim().Replace(ServiceSymbols.delimiter0, string.Empty), MessageType.Default);
			}
		}
	}

	public void AddChatMessage(string text, MessageType messageType = MessageType.Default) {
		GameObject message = CreateMessage (text, messageType);
	}

	public IEnumerator ChatMessageRoutine(string text, MessageType messageType) {
		GameObject message = CreateMessage (text, messageType);
		RectTransform messageRect = message.GetComponent<RectTransform>();
		string messageName = message.name;
		Canvas.ForceUpdateCanvases ();
		float messageHeight = messageRect.sizeDelta.y;
		// The "inProcess" name makes HideFromFlow and ReturnToFlow skip this block while it is
		// inactive. Without it, culling would activate the block early and remove padding that was
		// never added.
		message.name = "inProcess";
		message.SetActive (false);
		// If the indicator is hidden, it grows in. If it is already shown, it is moved back to the
		// bottom, below the new block.
		if (!typingAnimation.gameObject.activeSelf) {
			StartCoroutine (TypingAnimationRoutine ());
		} else {
			AddToChatFlow (typingAnimation);
		}
		// The typing delay is 0.012 s per character, so a 100-character text waits 1.2 s. The
		// indicator stays visible afterwards; TypingAnimationHideRoutine or
		// HideTypingAnimationInstantly hides it.
		yield return new WaitForSeconds(0.012f * text.Length);
		message.GetComponent<HorizontalLayoutGroup> ().enabled = false;
		message.gameObject.SetActive (true);
		// The real name is restored before the reveal so the block is culled normally from then
		// on.
		message.name = messageName;
		float startTime = Time.time;
		Image back = message.GetComponent<Image> ();
		Text textVisual = message.transform.FindChild ("text").GetComponent<Text> ();
		Color backColor = back.color;
		Color textColor = textVisual.color;
		float delta = 0;
		float processTime = 0.3f;
		var messageLayout = message.GetComponent<LayoutElement>();
		while (delta < processTime) {
			float ratio = delta / processTime;
			messageLayout.preferredHeight = Mathf.Lerp(0f, messageHeight, Utils.DynamicRatio(ratio));
			back.color = Color.Lerp (Color.clear, backColor, Utils.DynamicRatio (ratio));
			textVisual.color = Color.Lerp (Color.clear, textColor, Utils.DynamicRatio(ratio));
			yield return null;
			delta = Time.time - startTime;
			// Only one running reveal uses the flag, because it is cleared here. The lines after
			// the loop then set the final height and colors.
			if (skipRoutine) {
				skipRoutine = false;
				break;
			}
		}
		messageLayout.preferredHeight = messageHeight;
		back.color = backColor;
		textVisual.color = textColor;
	}

	private IEnumerator TypingAnimationRoutine() {
		typingAnimation.gameObject.SetActive (true);
		AddToChatFlow (typingAnimation);
		var grid = typingAnimation.GetComponent <GridLayoutGroup>();
		// The indicator grows from zero to a fixed cell height of 150 over 0.3 s.
		Vector2 targetSize = new Vector2(grid.cellSize.x, 150f); 
		Vector2 startSize = new Vector2(targetSize.x, 0f);
		float startTime = Time.time;
		float processTime = 0.3f;
		float delta = 0f;
		while (delta < processTime) {
			float ratio = delta / processTime;
			grid.cellSize = Vector2.Lerp(startSize, targetSize, Utils.DynamicRatio(ratio));
			yield return null;
			delta = Time.time - startTime;
		}
		grid.cellSize = targetSize;
	}

	public IEnumerator TypingAnimationHideRoutine() {
		var grid = typingAnimation.GetComponent <GridLayoutGroup>();
		Vector2 startSize = grid.cellSize;
		Vector2 targetSize = new Vector2(startSize.x, 0f);
		float startTime = Time.time;
		float processTime = 0.2f;
		float delta = 0f;
		while (delta < processTime) {
			float ratio = delta / processTime;
			grid.cellSize = Vector2.Lerp(startSize, targetSize, Utils.DynamicRatio(ratio));
			yield return null;
			delta = Time.time - startTime;
		}
		grid.cellSize = targetSize;
		// The cell height stays at 0 while the indicator is hidden, and TypingAnimationRoutine
		// starts again from 0.
		typingAnimation.gameObject.SetActive (false);
	}

	public void HideTypingAnimationInstantly() {
		typingAnimation.gameObject.SetActive (false);
	}

	public void ScrollDown() {
		Canvas.ForceUpdateCanvases ();
		// The canvas update makes sizeDelta match the current content. Setting anchoredPosition.y
		// to the full height moves the view to the end; nothing changes when the height is 0 or
		// less.
		if (chatFlow.sizeDelta.y > 0) {
			chatFlow.anchoredPosition = new Vector2 (0, chatFlow.sizeDelta.y);
		}
	}

	public IEnumerator MakeChooserRoutine(List<DalvovanEventDescriptor> answers) {
		// Waits one frame before building. The whole build then happens within one frame, and
		// currentChooser is set for KillCurrentChooser and HideChooserRoutine.
		yield return null;
		GameObject chooserSample = Resources.Load<GameObject> ("Prefabs/dalvovanAnswerChooser");
		GameObject chooserLineSample = Resources.Load<GameObject> ("Prefabs/answerChooserLine");
		GameObject answerSample = Resources.Load<GameObject> ("Prefabs/answerButton");
		currentChooser = Instantiate<GameObject> (chooserSample);
		RectTransform chooserTransform = currentChooser.GetComponent<RectTransform> ();
		RectTransform lineTransform = null;
		for (int i = 0; i < answers.Count; i++) {
			// Buttons go two per row. For example, 5 answers give rows of 2, 2 and 1, and each
			// button is named after its answer id.
			if (i % 2 == 0) {
				GameObject chooserLine = Instantiate<GameObject> (chooserLineSample);
				lineTransform = chooserLine.GetComponent<RectTransform> ();
				lineTransform.SetParent (chooserTransform, false);
			}
			DalvovanEventDescriptor answer = answers [i];
			GameObject answerButton = Instantiate<GameObject> (answerSample);
			RectTransform answerTransform = answerButton.GetComponent<RectTransform> ();
			answerTransform.FindChild ("text").GetComponent<Text> ().text = answer.text;
			answerButton.name = answer.id;
			answerTransform.SetParent (lineTransform, false);
			AddChooserButtonListener (answerTransform.GetComponent<Button>(), answer.id);
		}
		AddToChatFlow (chooserTransform);
		Canvas.ForceUpdateCanvases ();
		// When the indicator is showing, the chooser is hidden and the indicator's cell grows to
		// the chooser's measured height. Then the two swap places and the buttons fade in, so the
		// chooser seems to take over the indicator's space.
		if (typingAnimation.gameObject.activeSelf) {
			float height = chooserTransform.sizeDelta.y;
			chooserTransform.gameObject.SetActive (false);
			float startTime = Time.time;
			float delta = 0f;
			float processTime = 0.3f;
			var grid = typingAnimation.GetComponent <GridLayoutGroup>();
			Vector2 startSize = grid.cellSize;
			Vector2 targetSize = new Vector2(startSize.x, height);
			while (delta < processTime) {
				float ratio = delta / processTime;
				grid.cellSize = Vector2.Lerp(startSize, targetSize, Utils.DynamicRatio(ratio));
				yield return null;
				delta = Time.time - startTime;
			}
			typingAnimation.gameObject.SetActive (false);
			chooserTransform.gameObject.SetActive (true);
			// The cell size is reset only after the indicator is hidden, so the next
			// TypingAnimationRoutine still starts from its own sizes.
			grid.cellSize = startSize;
			startTime = Time.time;
			delta = 0f;
			List<Image> buttons = new List<Image> ();
			List<Text> texts = new List<Text> ();
			foreach (Transform line in chooserTransform) {
				foreach (Transform button in line) {
					buttons.Add (button.GetComponent<Image> ());
					texts.Add (button.FindChild ("text").GetComponent<Text> ());
				}
			}
			// Every button and text fades to the colors of the first one. buttons[0] throws if
			// answers is empty, but only on this branch.
			Color targetButtonColor = buttons [0].color;
			Color targetTextColor = texts [0].color;
			while (delta < processTime) {
				float ratio = delta / processTime;
				for (int i = 0; i < buttons.Count; i++) {
					Image button = buttons [i];
					Text text = texts [i];
					button.color = Color.Lerp(UnityEngine.Color.clear, targetButtonColor, Utils.DynamicRatio(ratio));
					text.color = Color.Lerp(UnityEngine.Color.clear, targetTextColor, Utils.DynamicRatio(ratio));
				}
				yield return null;
				delta = Time.time - startTime;
			}
			for (int i = 0; i < buttons.Count; i++) {
				Image button = buttons [i];
				Text text = texts [i];
				button.color = targetButtonColor;
				text.color = targetTextColor;
			}
		}
		// Starts a spread-out culling pass after the layout has changed.
		StartCoroutine(UpdateChatFlowRoutine ());
	}

	public void MakeDeadChooser(DalvovanEventDescriptor[] answers, string chosen) {
		GameObject chooserSample = Resources.Load<GameObject> ("Prefabs/dalvovanAnswerChooser");
		GameObject chooserLineSample = Resources.Load<GameObject> ("Prefabs/answerChooserLine");
		GameObject answerSample = Resources.Load<GameObject> ("Prefabs/answerButton");
		GameObject chooser = Instantiate<GameObject> (chooserSample);
		RectTransform chooserTransform = chooser.GetComponent<RectTransform> ();
		// Parented before the buttons are built. Unlike MakeChooserRoutine, it has no listeners
		// and no animation, and currentChooser is left unchanged.
		AddToChatFlow (chooserTransform);
		RectTransform lineTransform = null;
		for (int i = 0; i < answers.Length; i++) {
			if (i % 2 == 0) {
				GameObject chooserLine = Instantiate<GameObject> (chooserLineSample);
				lineTransform = chooserLine.GetComponent<RectTransform> ();
				lineTransform.SetParent (chooserTransform, false);
			}
			DalvovanEventDescriptor answer = answers [i];
			GameObject answerButton = Instantiate<GameObject> (answerSample);
			RectTransform answerTransform = answerButton.GetComponent<RectTransform> ();
			answerTransform.FindChild ("text").GetComponent<Text> ().text = answer.text;
			answerButton.name = answer.id;
			answerTransform.SetParent (lineTransform, false);
			var button = answerButton.GetComponent<Button> ();
			// The sprites are read before the Button is destroyed. The chosen answer gets the
			// pressed sprite, the others the disabled sprite, and with no Button left the row
			// can't be clicked.
			Sprite lightSprite = button.spriteState.pressedSprite;
			Sprite disabledSprite = button.spriteState.disabledSprite;
			Destroy (button);
			if (answer.id == chosen) {
				answerButton.GetComponent<Image> ().sprite = lightSprite;
			} else {
				answerButton.GetComponent<Image> ().sprite = disabledSprite;
			}
		}
	}

	private void AddChooserButtonListener(Button b, string id) {
		// Each call captures its own id parameter, so every button reports its own answer.
		b.onClick.AddListener (delegate {
			EventManager.SendChooserEvent(id);
		});
	}

	public IEnumerator KillCurrentChooser(string chosenId) {
		yield return null;
		foreach (Transform line in currentChooser.transform) {
			foreach (Transform button in line) {
				Button buttonComponent = button.GetComponent<Button> ();
				Sprite lightSprite = buttonComponent.spriteState.pressedSprite;
				Sprite disabledSprite = buttonComponent.spriteState.disabledSprite;
				Destroy (buttonComponent);
				// Buttons are matched by GameObject name, which MakeChooserRoutine set to the
				// answer id. currentChooser must already exist.
				if (button.name == chosenId) {
					button.GetComponent<Image> ().sprite = lightSprite;
				} else {
					button.GetComponent<Image> ().sprite = disabledSprite;
				}
			}
		}
	}

	public IEnumerator HideChooserRoutine() {
		yield return null;
		// Unity's overloaded bool check is false for a destroyed object, so a second call does
		// nothing even though the field is not cleared.
		if (currentChooser) {
			Destroy (currentChooser);
		}
	}

	private GameObject CreateMessage(string text, MessageType messageType) {
		GameObject messagePrefab = Resources.Load<GameObject> ("Prefabs/textBlock");
		if (messageType == MessageType.Fail) {
			messagePrefab = Resources.Load<GameObject> ("Prefabs/failBlock");
			// Example: Fail with "Lost" loads failBlock and shows "[Lost]".
			text = "[" + text + "]";
		} else if (messageType == MessageType.Success) {
			messagePrefab = Resources.Load<GameObject> ("Prefabs/successBlock");
			text = "[" + text + "]";
		} else if (messageType == MessageType.Service) {
			messagePrefab = Resources.Load<GameObject> ("Prefabs/serviceBlock");
			text = "[" + text + "]";
		}
		GameObject message = Instantiate<GameObject> (messagePrefab);
		RectTransform messageRect = message.GetComponent<RectTransform>();
		// Parented before the text is set.
		AddToChatFlow (messageRect);
		messageRect.FindChild("text").GetComponent<Text>().text = text;
		return message;
	}

	private void AddToChatFlow(RectTransform target) {
		if (target.parent != chatFlow) {
			target.SetParent (chatFlow, false);
		}
		// After parenting, childCount includes the target. Index count − 2 puts it just before the
		// last child, whether it is new or already in the list.
		target.SetSiblingIndex (chatFlow.childCount - 2);
	}

	private void HideFromFlow(RectTransform target, FlowEnd flowEnd) {
		if (target == typingAnimation || target.name == "inProcess") {
			return;
		}
		// For example, a 100-high child with spacing 10 adds 120 to the top block, or 120 × 0.85 =
		// 102 to the bottom block.
		float height = target.sizeDelta.y + spacing * 2;
		switch (flowEnd) {
		case FlowEnd.Top:
			paddingBlockTop.preferredHeight += height;
			break;
		case FlowEnd.Bottom:
			paddingBlockBottom.preferredHeight += height * magicK;
			break;
		}
		target.gameObject.SetActive (false);
	}

	private void ReturnToFlow(RectTransform target, FlowEnd flowEnd) {
		if (target == typingAnimation || target.name == "inProcess") {
			return;
		}
		float height = target.sizeDelta.y + spacing * 2;
		switch (flowEnd) {
		case FlowEnd.Top:
			// The block is clamped to zero instead of going negative when it holds less than this
			// child's height.
			if (paddingBlockTop.preferredHeight < height) {
				paddingBlockTop.preferredHeight = 0;
			} else {
				paddingBlockTop.preferredHeight -= height;
			}
			break;
		case FlowEnd.Bottom:
			if (paddingBlockBottom.preferredHeight < height * magicK) {
				paddingBlockBottom.preferredHeight = 0;
			} else {
				paddingBlockBottom.preferredHeight -= height * magicK;
			}
			break;
		}
		target.gameObject.SetActive (true);
	}

	private void OnApplicationPause(bool pause) {
		if (!pause) {
			// A resume sets the flag. If no reveal is running, the next ChatMessageRoutine ends
			// its reveal after its first frame.
			skipRoutine = true;
		}
	}

}
