using UnityEngine;


public class DalvovanOptimizationController : MonoBehaviour {
	RectTransform cashedTransform;
	GameObject cashedObject;

	// Use this for initialization
	void Awake () {
		cashedTransform = GetComponent<RectTransform> ();
	}

	// Use this for initialization
	void Start () {
		Init ();
	}
	// Use this for initialization
	public void Init () {
		cashedObject = cashedTransform.GetChild (0).gameObject;
	}
	
	// Update is called once per frame
	void Update () {
		CheckPosition ();
	}
	/// <summary>
	/// Hysteresis: the child is hidden beyond ±8 on world y and shown again only inside ±6, so an
	/// object resting near one edge does not toggle every frame.
	/// </summary>
	public void CheckPosition () {
		if (cashedObject.activeSelf == true) {
			if (cashedTransform.position.y > 8f || cashedTransform.position.y < -8f) {
				cashedObject.SetActive(false);
				Debug.Log("DIS");
			}
			
		} else {
			if(cashedTransform.position.y < 6f){
				if(cashedTransform.position.y > -6f){
					cashedObject.SetActive(true);
					Debug.Log("ENA");
				}
			}
		}
	}
}
