using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows one panel at a time, with popups over it, and keeps a history of the panels to return
/// to. Flows queue panels on the history (AddToPreviousPanels) and then walk back through them
/// with ReturnToPreviousPanel, one at a time.
/// </summary>
public class UIManager : MonoBehaviour {
	public static UIManager Instance;

	public delegate void PanelAction (Panel.Type panelType);

	/// <summary>
	/// Raised each time a panel becomes the current one, after the switch is complete.
	/// </summary>
	public event PanelAction OpenedPanel;

	public List<Panel> panels;

	public DeadPanel deadPanel;
	public GamePanel gamePanel;
	public TutorialPanel tutorialPanel;
	public SkinsPanel skinsPanel;
	public SkinUnlockPanel skinUnlockPanel;

	// Each entry is a panel type and whether it was shown as a popup; the top is the list's end.
	private List<(Panel.Type type, bool isPopup)> previousPanels = new List<(Panel.Type type, bool isPopup)> ();

	private Panel currentPanel;
	private Panel.Type lastPanelType = Panel.Type.None;

	void Awake () {
		if (Instance == null) {
			Instance = this;
		} else {
			Destroy (this);
		}
	}

	/// <summary>
	/// The scene leaves panels in any state; everything but a panel already shown is hidden.
	/// </summary>
	void Start () {
		foreach (Panel panel in panels) {
			if (panel != null && panel != currentPanel) {
				panel.gameObject.SetActive (false);
			}
		}
	}

	public void ShowPanel (Panel.Type panelType, bool isPopup) {
		Panel panel = GetPanel (panelType);
		if (panel == null) {
			Debug.LogWarning ("UIManager: no panel of type " + panelType);
			return;
		}

		if (currentPanel != null) {
			previousPanels.Add ((currentPanel.panelType, currentPanel.isCurrentlyPopup));
		}

		SetCurrent (panel, isPopup || panel.isAlwaysPopup);
	}

	/// <summary>
	/// Hides the current panel and shows the one on top of the history. A popup entry is shown over
	/// the nearest full panel below it in the history. With an empty history there is nothing to
	/// return to, and the current panel stays.
	/// </summary>
	public void ReturnToPreviousPanel () {
		if (previousPanels.Count == 0) {
			return;
		}

		if (currentPanel != null) {
			currentPanel.gameObject.SetActive (false);
		}

		var entry = previousPanels [previousPanels.Count - 1];
		previousPanels.RemoveAt (previousPanels.Count - 1);

		Panel panel = GetPanel (entry.type);
		if (panel == null) {
			ReturnToPreviousPanel ();
			return;
		}

		bool isPopup = entry.isPopup || panel.isAlwaysPopup;
		if (isPopup) {
			Panel basePanel = GetPanelBelowPopups ();
			if (basePanel != null) {
				HideAllExcept (basePanel);
				Present (basePanel, false);
			}
		}

		SetCurrent (panel, isPopup);
	}

	public void ReturnToPreviousPanelWithDelay (float delay) {
		StartCoroutine (ReturnToPreviousPanelCoroutine (delay));
	}

	private IEnumerator ReturnToPreviousPanelCoroutine (float delay) {
		yield return new WaitForSeconds (delay);
		ReturnToPreviousPanel ();
	}

	public void AddToPreviousPanels (Panel.Type panelType, bool isPopup) {
		previousPanels.Add ((panelType, isPopup));
	}

	public void RemoveFromPreviousPanels (Panel.Type panelType) {
		previousPanels.RemoveAll (x => x.type == panelType);
	}

	public void RemoveAllPreviousPanels () {
		previousPanels.Clear ();
	}

	public Panel.Type GetCurrentPanelType () {
		return currentPanel != null ? currentPanel.panelType : Panel.Type.None;
	}

	/// <summary>
	/// The current panel is always the top one on screen, popup or not.
	/// </summary>
	public Panel.Type GetTopPanelOrPopupType () {
		return GetCurrentPanelType ();
	}

	/// <summary>
	/// The panel that was current before the current one, whether it was left by ShowPanel or by
	/// ReturnToPreviousPanel.
	/// </summary>
	public Panel.Type GetLastPanelType () {
		return lastPanelType;
	}

	public Panel GetPanel (Panel.Type panelType) {
		return panels.Find (x => x != null && x.panelType == panelType);
	}

	private void SetCurrent (Panel panel, bool isPopup) {
		if (!isPopup) {
			HideAllExcept (panel);
		}

		lastPanelType = currentPanel != null ? currentPanel.panelType : Panel.Type.None;
		currentPanel = panel;
		Present (panel, isPopup);

		if (OpenedPanel != null) {
			OpenedPanel (panel.panelType);
		}
	}

	private void Present (Panel panel, bool isPopup) {
		panel.isCurrentlyPopup = isPopup;
		if (panel.filterImage != null) {
			panel.filterImage.SetActive (isPopup);
		}
		panel.gameObject.SetActive (true);
	}

	private void HideAllExcept (Panel shownPanel) {
		foreach (Panel panel in panels) {
			if (panel != null && panel != shownPanel && panel.gameObject.activeSelf) {
				panel.gameObject.SetActive (false);
			}
		}
	}

	private Panel GetPanelBelowPopups () {
		for (int i = previousPanels.Count - 1; i >= 0; i--) {
			Panel panel = GetPanel (previousPanels [i].type);
			if (panel != null && !previousPanels [i].isPopup && !panel.isAlwaysPopup) {
				return panel;
			}
		}
		return null;
	}
}
