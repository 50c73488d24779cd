/*
 * Writes "Round N" onto the front and back text, turning the 0-based roundID into 1-based, so
 * round 0 shows "Round 1".
 */
using UnityEngine;
using TMPro;

public class RoundCounterController : MonoBehaviour {
    public TMP_Text frontText;
    public TMP_Text backText;

    public void Init() {
    }

    public void SetBackText(int roundID) {
        backText.text = "Round " + (roundID + 1).ToString();
    }

    public void SetFrontText(int roundID) {
        frontText.text = "Round " + (roundID + 1).ToString();
    }
}
