/*
 * Fills the screen's "content" child with one answer-button prefab per supported language:
 * Russian, English and German. Each button's click raises the change-language event with its
 * SystemLanguage. The buttons are built when the base screen controller calls the overridden Init.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class LanguageListController : UtilityScreenController {


	protected override void Init ()
	{
		// The base initialization runs first, so whatever the base screen sets up exists before
		// the buttons are added.
		base.Init ();

		GameObject prefab = Resources.Load<GameObject>("Prefabs/answerButton");
		RectTransform content = transform.FindChild("content") as RectTransform;
		GameObject go = Instantiate(prefab);
		// Passing false keeps the prefab's local layout values when it is parented under the UI
		// container.
		go.GetComponent<RectTransform>().SetParent(content,false);
		go.GetComponentInChildren<Text>().text = "Русский";
		go.GetComponent<Button>().onClick.AddListener(() =>{ChangeLocale(SystemLanguage.Russian);});

		go = Instantiate(prefab);
		go.GetComponent<RectTransform>().SetParent(content,false);
		go.GetComponentInChildren<Text>().text = "English";
		go.GetComponent<Button>().onClick.AddListener(() =>{ChangeLocale(SystemLanguage.English);});

		go = Instantiate(prefab);
		go.GetComponent<RectTransform>().SetParent(content,false);
		go.GetComponentInChildren<Text>().text = "Deutsche";
		go.GetComponent<Button>().onClick.AddListener(() =>{ChangeLocale(SystemLanguage.German);});
	}

	void ChangeLocale(SystemLanguage targetLocale){

		EventManager.SendChangeLanguageEvent(targetLocale);
	}
}
