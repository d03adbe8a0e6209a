/*
 * Makes UI pieces from four prefabs loaded from Resources: message blocks and answer choosers are
 * instantiated and given their Init call before being returned, while chooser lines and answer
 * buttons come back as bare RectTransforms. Init must run before any Get method, since the prefab
 * fields start null.
 */
using UnityEngine;

public static class UIFactory {

	private static GameObject messageBlockSample;
	private static GameObject answerChooserSample;
	private static GameObject chooserLineSample;
	private static GameObject answerButtonSample;

	public static void Init(){
		messageBlockSample = Resources.Load<GameObject>("Prefabs/textBlock");
		answerChooserSample = Resources.Load<GameObject>("Prefabs/dalvovanAnswerChooser");
		chooserLineSample = Resources.Load<GameObject>("Prefabs/answerChooserLine");
		answerButtonSample = Resources.Load<GameObject>("Prefabs/answerButton");
	}

	public static MessageBlock GetMessageBlock(){
		MessageBlock block = GameObject.Instantiate(messageBlockSample).GetComponent<MessageBlock>();
		block.Init();
		return block;
	}

	public static AnswerChooser GetAnswerChooser(){
		AnswerChooser chooser = GameObject.Instantiate(answerChooserSample).GetComponent<AnswerChooser>();
		chooser.Init();
		return chooser;
	}

	public static RectTransform GetChooserLine(){
		return GameObject.Instantiate(chooserLineSample).GetComponent<RectTransform>();
	}

	public static RectTransform GetAnswerButton(){
		return GameObject.Instantiate(answerButtonSample).GetComponent<RectTransform>();
	}

	public static void DestroyChooserLine(RectTransform line){
		DestroyElement(line);
	}

	//out of its parent at once, destroyed at the end of the frame
	public static void DestroyElement(RectTransform element){
		// Code that counts or walks the parent's children later in the same frame therefore no
		// longer sees the element.
		element.SetParent(null, false);
		GameObject.Destroy(element.gameObject);
	}
}
