/*
 * Drives the slide-out menu: the main button plays an animator and scales the option buttons in or
 * out, while each option opens a utility screen, opens a store page, flips a GlobalStat setting or
 * restarts. Start looks up the three utility screens and hides them; opening one of them calls
 * ToggleMenu, which closes the menu. Toggles are serialized through the main button's interactable
 * flag, and closed flips only once a run has finished.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class MenuController : MonoBehaviour 
{
    private Button mainButton;
    /// <summary>
    /// Its "toggle" trigger plays both the opening and the closing animation.
    /// </summary>
    private Animator cashedAnimator;
    /// <summary>
    /// True while the menu is closed; ToggleMenuRoutine flips it only at the end of each run.
    /// </summary>
    private bool closed;
    private CheckpointListController checkpointList;
    private WatchScreenController watchScreen;
    private LanguageListController languageList;
    private Transform buttonContainer;

    private void Awake()
    {
        mainButton = transform.FindChild("dalvovanButton").GetComponent<Button>();
        mainButton.onClick.AddListener(delegate {ToggleMenu();});
        cashedAnimator = GetComponent<Animator>();
        // The menu starts closed, so all option buttons stay hidden until the first toggle shows
        // them.
        closed = true;
        buttonContainer = transform.FindChild("buttons");
        foreach(Transform child in buttonContainer)
        {
            child.gameObject.SetActive(false);
        }
    }



    private void Start()
    {
        // FindObjectOfType returns only active objects, so each screen must be active when the
        // scene loads and is hidden here.
        checkpointList = FindObjectOfType<CheckpointListController>();
        checkpointList.gameObject.SetActive(false);

        watchScreen = FindObjectOfType<WatchScreenController>();
        watchScreen.gameObject.SetActive(false);

        languageList = FindObjectOfType<LanguageListController>();
        languageList.gameObject.SetActive(false);

        // Apple watch init
        Transform buttonTransform = buttonContainer.FindChild("watch");
        // On iPhone the watch button opens the watch screen; on other platforms it is removed.
        if(Application.platform == RuntimePlatform.IPhonePlayer)
        {
            buttonTransform.GetComponent<Button>().onClick.AddListener(delegate {watchScreen.OpenScreen();});
            buttonTransform.FindChild("text").GetComponent<Text>().text = "Apple watch";
        }
        else
        {
            Destroy(buttonTransform.gameObject);
        }

        buttonTransform = buttonContainer.FindChild("language");
        buttonTransform.GetComponent<Button>().onClick.AddListener(delegate {languageList.OpenScreen();});

        // Adjustments for platforms other than iPhone
        if(Application.platform != RuntimePlatform.IPhonePlayer)
        {
            // Under the same condition that removes the watch button, the language button gets
            // wider text and icon and a fixed position and size.
            RectTransform languageRectTransform = buttonTransform.GetComponent<RectTransform>();
            buttonTransform.FindChild("text").GetComponent<LayoutElement>().preferredWidth = 600;
            buttonTransform.FindChild("icon").GetComponent<LayoutElement>().preferredWidth = 80;
            languageRectTransform.anchoredPosition = new Vector2(0f, 458f);
            languageRectTransform.sizeDelta = new Vector2(900f, 220f);
        }

        buttonTransform = buttonContainer.FindChild("checkpoint");
        buttonTransform.GetComponent<Button>().onClick.AddListener(delegate {checkpointList.OpenScreen();});

        buttonTransform = buttonContainer.FindChild("moreGames");
        buttonTransform.GetComponent<Button>().onClick.AddListener(delegate {Application.OpenURL("https://play.google.com/store/apps/dev?id=0000000000000000000");});

        buttonTransform = buttonContainer.FindChild("like");
        buttonTransform.GetComponent<Button>().onClick.AddListener(delegate {Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.storygame");});

        buttonTransform = buttonContainer.FindChild("fastMode");
        // Music and sound store their flags through SaveSettings, while fast mode only flips its
        // flag; each then refreshes the icons and labels.
        buttonTransform.GetComponent<Button>().onClick.AddListener(delegate {GlobalStat.fastMode = !GlobalStat.fastMode; UpdateMenu();});

        buttonTransform = buttonContainer.FindChild("music");
        buttonTransform.GetComponent<Button>().onClick.AddListener(delegate {GlobalStat.musicEnabled = !GlobalStat.musicEnabled; GlobalStat.SaveSettings(); UpdateMenu();});

        buttonTransform = buttonContainer.FindChild("sound");
        buttonTransform.GetComponent<Button>().onClick.AddListener(delegate {GlobalStat.soundEnabled = !GlobalStat.soundEnabled; GlobalStat.SaveSettings(); UpdateMenu();});

        buttonTransform = buttonContainer.FindChild("restart");
        buttonTransform.GetComponent<Button>().onClick.AddListener(delegate {DalvovanTempController.Restart();});

        UpdateLocalization();
    }

    public void UpdateLocalization()
    {
        // Only these buttons carry fixed localized labels; music, sound and fast mode get
        // state-dependent text from UpdateMenu, which is called at the end.
        string[] buttonNames = { "watch", "language", "like", "moreGames", "restart","checkpoint" };
        foreach(string buttonName in buttonNames)
        {
            Transform textTransform = buttonContainer.FindChild(buttonName + "/text");
            Text text = textTransform != null ? textTransform.GetComponent<Text>() : null;
            // Skips any button that lacks a text child or a Text component.
            if(text == null) continue;
            text.text = LocalizationManager.GetButtonText(buttonName);
        }

        UpdateMenu();
    }

    public void ToggleMenu()
    {
        // Before opening, the labels are refreshed and every utility screen is closed, so the menu
        // never opens over one.
        if(closed)
        {
            UpdateMenu();
            watchScreen.CloseScreen();
            languageList.CloseScreen();
            checkpointList.CloseScreen();
        }      
        StartCoroutine(ToggleMenuRoutine());
    }

    public void UpdateMenu()
    {
        // The icon shows the current state while the label names the action: with music on, the
        // icon is musicOn and the text is the "musicOff" string.
        buttonContainer.FindChild("music/icon").GetComponent<Image>().sprite = Resources.Load<Sprite>("Textures/Icons/" + (GlobalStat.musicEnabled ? "musicOn" : "musicOff"));
        buttonContainer.FindChild("music/text").GetComponent<Text>().text = GlobalStat.musicEnabled ? LocalizationManager.GetButtonText("musicOff") : LocalizationManager.GetButtonText("musicOn");
        buttonContainer.FindChild("sound/icon").GetComponent<Image>().sprite = Resources.Load<Sprite>("Textures/Icons/" + (GlobalStat.soundEnabled ? "soundOn" : "soundOff"));
        buttonContainer.FindChild("sound/text").GetComponent<Text>().text = GlobalStat.soundEnabled ? LocalizationManager.GetButtonText("soundOff") : LocalizationManager.GetButtonText("soundOn");
        buttonContainer.FindChild("fastMode/icon").GetComponent<Image>().sprite = Resources.Load<Sprite>("Textures/Icons/" + (GlobalStat.fastMode ? "fastModeOn" : "fastModeOff"));
        buttonContainer.FindChild("fastMode/text").GetComponent<Text>().text = GlobalStat.fastMode ? LocalizationManager.GetButtonText("fastModeOff") : LocalizationManager.GetButtonText("fastModeOn");
    }

    private IEnumerator ToggleMenuRoutine()
    {
        // Waits out a running toggle so two animations never overlap; ToggleMenu has already read
        // closed before this wait.
        while(!mainButton.interactable)
        {
            yield return null;
        }
        mainButton.interactable = false;

        if(closed)
        {
            // When opening, the animator plays for 0.7 s, then the buttons grow in and the routine
            // waits for them.
            cashedAnimator.SetTrigger("toggle");
            yield return new WaitForSeconds(0.7f);
            yield return StartCoroutine(ToggleButtonsRoutine(false));
        }
        else
        {
            // When closing, the buttons shrink during the animation without being awaited; the 0.7
            // s wait covers their 0.3 s.
            StartCoroutine(ToggleButtonsRoutine(true));
            cashedAnimator.SetTrigger("toggle");
            yield return new WaitForSeconds(0.7f);
        }

        closed = !closed;
        mainButton.interactable = true;
    }

    private IEnumerator ToggleButtonsRoutine(bool hide)
    {
        // Animates every child of the container over 0.3 s, moving each between its recorded
        // layout position and the container origin and scaling it between zero and one.
        float startTime = Time.time;
        float processTime = 0.3f;
        float delta = 0.0f;
        Vector3 startScale = hide ? Vector3.one : Vector3.zero;
        Vector3 targetScale = hide ? Vector3.zero : Vector3.one;
        List<RectTransform> rectTransforms = new List<RectTransform>();
        List<Vector2> startPositions = new List<Vector2>();
        foreach(Transform child in buttonContainer)
        {
            rectTransforms.Add(child.GetComponent<RectTransform>());
            startPositions.Add(child.GetComponent<RectTransform>().anchoredPosition);
        }

        // Activation
        if(!hide)
        {
            // Showing activates the children first, because inactive ones would not render during
            // the animation.
            foreach(Transform child in buttonContainer)
            {
                child.gameObject.SetActive(true);
            }
        }

        while(delta < processTime)
        {
            // Elapsed time is measured after each frame; for example, 0.15 s in gives a ratio of
            // 0.5, which the easing functions map before each Lerp.
            float ratio = delta / processTime;

            for(var i = 0; i < rectTransforms.Count; i++)
            {
                RectTransform button = rectTransforms[i];
                if(hide)
                {
                    button.localScale = Vector3.Lerp(startScale, targetScale, Utils.DynamicRatio(ratio));
                    button.anchoredPosition = Vector2.Lerp(startPositions[i], Vector2.zero, Utils.DynamicRatio(ratio));
                }
                else
                {
                    // Showing uses a ping-pong ratio with a boundless lerp for scale, while
                    // position uses the same easing as hiding.
                    button.localScale = Utils.Vector3BoundlessLerp(startScale, targetScale, Utils.PingPongRatio(ratio, 0.1f));
                    button.anchoredPosition = Vector2.Lerp(Vector2.zero, startPositions[i], Utils.DynamicRatio(ratio));
                }
            }

            yield return null;
            delta = Time.time - startTime;
        }

        // Deactivation
        if(hide)
        {
            // The loop exits once elapsed time reaches 0.3 s, so the last frame may fall short of
            // ratio 1; these steps snap each button to its final state.
            foreach(RectTransform button in rectTransforms)
            {
                button.gameObject.SetActive(false);
            }
        }
        else
        {
            foreach(RectTransform button in rectTransforms)
            {
                button.localScale = targetScale;
            }
        }
        
        // Cleanup
        for(var i = 0; i < rectTransforms.Count; i++)
        {
            // Restores the recorded positions so the next run starts from the layout positions;
            // hidden buttons are already inactive, so the jump is not seen.
            rectTransforms[i].anchoredPosition = startPositions[i];
        }
    }


}
