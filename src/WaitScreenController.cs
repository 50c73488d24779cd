using UnityEngine;
using TMPro;

public class WaitScreenController : MonoBehaviour {
    public TMP_Text waitText;
    GameStateInterface gameState;

    public void SetActive(bool active, GameStateInterface _gameState) {
        gameState = _gameState;
        gameObject.SetActive(active);
    }

    public void UpdateWaitScreenText(int numResponses) {
        waitText.text = string.Format("Waiting for {0} more responses", numResponses);
    }

    /// <summary>
    /// While shown, the count follows the responses; once the last page is open nothing is awaited.
    /// </summary>
    void Update() {
        if (!gameState.IsFinished(gameState.activePageID)) {
            UpdateWaitScreenText(gameState.minResponsesToNextRound - gameState.GetNumResponsesToPage(gameState.activePageID + 1));
        }
    }
}
