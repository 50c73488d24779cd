using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Get Started is left to the flip chart and the cursor.
/// </summary>
public class ButtonController : MonoBehaviour {
    public Button beginButton;
    public Button getStartedButton;
    public List<Button> controlButtons;

    public void DisableAllButtons() {
        beginButton.interactable = false;
        SetControlButtons(false);
    }

    public void EnableControlButtons() {
        SetControlButtons(true);
    }

    void SetControlButtons(bool interactable) {
        foreach (Button button in controlButtons) {
            button.interactable = interactable;
        }
    }
}
