/*
 * Base for scroll-list rows: built from and serialized to a description string, flagged busy while
 * animating in.
 */
using UnityEngine;

public abstract class UIElement : MonoBehaviour
{
    public bool busy;
	public abstract string GetDescriptionString();

	public abstract void InitWithString(string descriptionString);
    
    public abstract Coroutine UpdateVisuals();

    public abstract Coroutine InitAndAppear(string description);
}
