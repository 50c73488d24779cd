using UnityEngine;
using TMPro;

/// <summary>
/// Counts down while running and not paused. IsFinished answers true once, in the first call after
/// the time has run out.
/// </summary>
public class TimerController : MonoBehaviour {
    public TMP_Text timerText;
    float secondsLeft;
    bool running;
    bool paused;
    bool finished;

    public void Init(float seconds, bool _paused) {
        secondsLeft = seconds;
        paused = _paused;
        running = true;
        finished = false;
    }

    public void Pause(bool _paused) {
        paused = _paused;
    }

    public void Stop() {
        running = false;
    }

    void Update() {
        if (running && !paused) {
            secondsLeft = Mathf.Max(secondsLeft - Time.deltaTime, 0);
            if (secondsLeft == 0) {
                running = false;
                finished = true;
            }
            UpdateDisplay();
        }
    }

    public void UpdateDisplay() {
        int seconds = (int)secondsLeft;
        timerText.text = string.Format("{0}:{1:00}", seconds / 60, seconds % 60);
    }

    public bool IsFinished() {
        bool justFinished = finished;
        finished = false;
        return justFinished;
    }
}
