/*
 * Base class for screens opened from the menu: Awake calls the virtual Init, which wires the
 * optional close button and finds the MenuController, and opening a screen toggles the menu, then
 * activates the screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class UtilityScreenController : MonoBehaviour 
{
    public Text textBlock;
    public Button closeButton;
    private MenuController menu;

    protected virtual void Awake()
    {
        Init();
    }
    protected virtual void Init()
    {
        if(closeButton)
        {
            closeButton.onClick.AddListener(delegate {CloseScreen();});
        }
        menu = FindObjectOfType<MenuController>();
    }

    public virtual void OpenScreen()
    {
        menu.ToggleMenu();
        gameObject.SetActive(true);
    }

    public virtual void CloseScreen()
    {
        gameObject.SetActive(false);
    }
}
