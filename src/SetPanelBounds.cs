using UnityEngine;

/// <summary>
/// Keeps a panel inside the screen's safe area (clear of notches and rounded corners) by
/// anchoring its RectTransform to it.
/// </summary>
public class SetPanelBounds : MonoBehaviour {

	void Start () {
		RectTransform rectTransform = GetComponent<RectTransform> ();
		Rect safeArea = Screen.safeArea;
		rectTransform.anchorMin = new Vector2 (safeArea.x / Screen.width, safeArea.y / Screen.height);
		rectTransform.anchorMax = new Vector2 ((safeArea.x + safeArea.width) / Screen.width, (safeArea.y + safeArea.height) / Screen.height);
	}
}
