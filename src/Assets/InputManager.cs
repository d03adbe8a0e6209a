/*
 * Tracks the first touch each frame and keeps the current screen position, world position,
 * per-frame drag delta and a 2D physics hit under the finger. It raises the static `InputEvent`
 * with Start, Changed or End phases for subscribers. Other scripts find it through `instance`,
 * which locates an existing scene object rather than creating one. The static `inputEnabled` flag
 * pauses all tracking for every instance.
 */
using UnityEngine;


public class InputManager : MonoBehaviour
{
//accessor
	public RaycastHit2D currentHitInfo;
	/// <summary>
	/// When this is false, Update returns early, so no phase changes are recorded and no events
	/// fire until it is re-enabled.
	/// </summary>
	public static bool inputEnabled = true;

	public delegate void InputEventHandler(InputPhase inputPhase);
	public static event InputEventHandler InputEvent;
		
	/// <summary>
	/// `delta` reads as zero once a touch has ended, because EndInput clears `inputActive` while
	/// `_delta` keeps its last value.
	/// </summary>
	public Vector2 delta{get{return (inputActive)? _delta : Vector2.zero;}}
	public Vector3 worldPosition{get{return currentWorldPosition;}}
	public Vector2 screenPosition{get{return currentPosition;}}
		
	bool inputActive = true;


//private
	Vector2 currentWorldPosition;
	Vector2 lastPosition;
	Vector2 currentPosition;
	Vector2 _delta;

//singleton
	static InputManager _instance = null;
	
	
	public static InputManager instance {
		get {
			// This searches the loaded scene, so it returns null if no InputManager component is
			// present.
			if (!_instance) 
				_instance = FindObjectOfType(typeof(InputManager)) as InputManager;
			return _instance;
		}
	}	
	
//lifetime
	void Update ()
	{
		if(!inputEnabled){
			return;
		}
		
		// Only touch index 0 is read, so extra fingers are ignored.
		if (Input.touches.Length > 0)
		{
			Touch touch = Input.GetTouch(0);
			
			switch (touch.phase)
			{
			case TouchPhase.Began:
				StartInput(touch.position);
				break;
			// A stationary touch goes through UpdateInput, which sets the delta to zero, and the
			// equality check there suppresses the Changed event.
			case TouchPhase.Stationary:
			case TouchPhase.Moved:
				UpdateInput(touch.position);
				break;
			case TouchPhase.Ended:
			case TouchPhase.Canceled:
				EndInput();
				break;
			}
		}
	}
		
	void StartInput(Vector2 position)
	{
		inputActive = true;
			
		lastPosition = currentPosition = position;
		UpdateHitInfo();
			
		if (InputEvent != null)
			InputEvent(InputPhase.Start);
	}
	
	void UpdateInput(Vector2 position)
	{			
		lastPosition = currentPosition;
		currentPosition = position;
		_delta = currentPosition - lastPosition;
			
		UpdateHitInfo();

		if (InputEvent != null && !currentPosition.Equals(lastPosition))
			InputEvent(InputPhase.Changed);
	}
		
	void EndInput()
	{
		inputActive = false;
			
		if (InputEvent != null)
			InputEvent(InputPhase.End);
	}

	void UpdateHitInfo(){
		// The world point keeps the camera-derived z, but a Raycast2D with a zero direction simply
		// tests which collider lies at that point.
		currentWorldPosition = Camera.main.ScreenToWorldPoint(currentPosition);
		currentHitInfo = Physics2D.Raycast(currentWorldPosition,Vector2.zero);
	}
	
	public enum InputPhase {Start, End, Changed}
}

public class InputDescriptor{

	public InputDescriptor(){

	}
}
