/*
 * Draws one rankable tile: its name and rank on front and back text, a flip animation and optional
 * sound when the rank changes, arrows showing how far it has moved from its start rank, and a
 * points label when settings allow. Timer measures Time.time elapsed against a duration and drives
 * the fade from the error colour back to the unselected colour, which UpdateColor applies every
 * frame. Init has to run before UpdateRank or the label methods, since it sets the settings, arrow
 * prefab, background image and audio source they use.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class Timer {
    float startTime;
    float numSeconds;

    public Timer(float _seconds) {
        startTime = Time.time;
        numSeconds = _seconds;
    }
    public float GetPercentComplete() {
        // Passes 1 once the duration is over; Color.Lerp clamps its factor, so the colour stays at
        // the end value.
        return (Time.time - startTime) / numSeconds;
    }

    public bool IsFinished() {
        return Time.time - startTime > numSeconds;
    }
}

// Want to propigate but allow for the fact that we might want to turn turn it off.
public class ListElementSettings {
    /// <summary>
    /// Read by every label method to decide whether effectLabel shows a points figure or stays
    /// empty.
    /// </summary>
    public bool showPoints;

    public ListElementSettings(bool _showPoints) {
        showPoints = _showPoints;
    }
}

public class ListElement : MonoBehaviour {
    List<GameObject> drawnArrows = new List<GameObject>();
    
    /// <summary>
    /// ListController finds elements by name through this field, which Init sets.
    /// </summary>
    public string name;
    public int rank;
    public bool useRankID;
    public TMP_Text frontLabel;
    public TMP_Text backLabel;
    public TMP_Text frontRank;
    public TMP_Text backRank;
    
    public RectTransform arrowParent;
    public TMP_Text effectLabel;
    /// <summary>
    /// Baseline for the arrows: UpdateArrows draws one arrow per place between rank and this value.
    /// </summary>
    public int startRank;
    public Color upArrowColor;
    public Color downArrowColor;
    public ListElementSettings settings;

    Timer errorDecayTimer;
    public AudioClip flipSound;
    AudioSource audioSource;

    Image background;
    ElementState state;
    public Color selectedColor;
    public Color unselectedColor;
    public Color errorColor;
    public Animation flipAnimations;

    /// <summary>
    /// Captured in Init; UpdateColor shows selectedColor whenever the tile's parent is any other
    /// transform.
    /// </summary>
    Transform originalParent;

    GameObject arrow;

    public void Init(string _name, int _startRank, ListElementSettings _settings) {
        originalParent = transform.parent;
        name = _name;
        startRank = _startRank;
        rank = _startRank;
        settings = _settings;
        UpdateLabels();
        arrow = Resources.Load<GameObject>("Arrow");
        background = GetComponentInChildren<Image>();
        audioSource = GameObject.Find("Audio Source").GetComponent<AudioSource>();
    }

    public void UpdateRank(int newRank, bool showArrows) {
        // The direction is chosen against the old rank before it is overwritten; an equal rank
        // plays no animation but still refreshes labels and arrows.
        if (newRank < rank) {
            AnimateFlipDown(newRank);
        }
        if (newRank > rank) {
            AnimateFlipUp(newRank);
        }
        rank = newRank;
        UpdateLabels();
        if (showArrows) {
            UpdateArrows();
        }
    }

    void AnimateFlipUp(int newRank) {
        // The front shows the old rank and the back the new one, so the flip turns from one to the
        // other.
        frontLabel.text = rank.ToString() + ") " + name;
        backLabel.text = newRank.ToString() + ") " + name;
        

        // Stopping first makes a tile that is still mid-flip restart the clip cleanly.
        if (flipAnimations.isPlaying) {
            flipAnimations.Stop();
        }
        
        flipAnimations["Flip Up"].speed = 4f;
        flipAnimations.Play("Flip Up");
        
        if (settings.showPoints) {
            // Rank 1 gives "Win 100 Pts", rank 6 gives "Win 0 Pts" and rank 8 gives "Lose 40 Pts".
            int points = 120 - 20 * newRank;
            if (points < 0) effectLabel.text = string.Format("Lose {0} Pts", -points);
            else effectLabel.text = string.Format("Win {0} Pts", points);
            
        }
        else {
            effectLabel.text = "";
        }

        // The sound plays only when the tile's parent object has exactly this name.
        if (transform.parent.name == "FlipChart Scroll View") {
            audioSource.PlayOneShot(flipSound);
        }

    }
        void AnimateFlipDown(int newRank) {
        frontLabel.text = rank.ToString() + ") " + name;
        backLabel.text = newRank.ToString() + ") " + name;
        

        if (flipAnimations.isPlaying) {
            flipAnimations.Stop();
        }
        
        flipAnimations["Flip Down"].speed = 4f;
        flipAnimations.Play("Flip Down");
        
        if (settings.showPoints) {
            int points = 120 - 20 * newRank;
            if (points < 0) effectLabel.text = string.Format("Lose {0} Pts", -points);
            else effectLabel.text = string.Format("Win {0} Pts", points);
            
        }
        else {
            effectLabel.text = "";
        }

        if (transform.parent.name == "FlipChart Scroll View") {
            audioSource.PlayOneShot(flipSound);
        }

    }

    void UpdateOffset() {

    }

    void UpdateLabels() {
        if (useRankID) {
            frontRank.text = rank.ToString();
            backRank.text = rank.ToString();
            frontLabel.text = name;
            backLabel.text = name;
        } else {
            frontLabel.text = rank.ToString() + ") " + name;
            backLabel.text = rank.ToString() + ") " + name;
        }

        if (settings.showPoints) {
            int points = 120 - 20 * rank;
            if (points < 0) effectLabel.text = string.Format("Lose {0} Pts", -points);
            else effectLabel.text = string.Format("Win {0} Pts", points);
            
        }
        else {
            effectLabel.text = "";
        }
    }

    void UpdateArrows() {
        int displacement = rank - startRank;
        // The arrow pool only grows; extra arrows from an earlier, larger move are kept and hidden
        // below.
        while(drawnArrows.Count < Mathf.Abs(displacement)) {
            GameObject newArrow = Instantiate<GameObject>(arrow, arrowParent, false);
            drawnArrows.Add(newArrow);
            
        }
        foreach(GameObject go in drawnArrows) {
            go.SetActive(false);
        }
        for (int i = 0; i < Mathf.Abs(displacement); i++) {
            drawnArrows[i].SetActive(true);
            // A negative displacement means the tile moved up: start rank 5, rank 2 gives three
            // up-coloured arrows at rotation 0, and a positive one gives down-coloured arrows
            // turned 180 degrees.
            drawnArrows[i].GetComponent<Image>().color = (displacement < 0)
                ? upArrowColor
                : downArrowColor;
            drawnArrows[i].GetComponent<RectTransform>().rotation = Quaternion.Euler(0, 0, (displacement < 0) ? 0 : 180);
        }
    }

    public void SetError(bool errorPresent) {
        state = errorPresent ? ElementState.error : ElementState.noError;
        if (errorPresent) {
            // Each new error restarts a 1.5 second fade.
            errorDecayTimer = new Timer(1.5f);
        }
    }

    void UpdateColor() {
        if (state == ElementState.error) {
            // Once the fade ends the state returns to noError, and the following frame paints the
            // normal colour.
            if (errorDecayTimer.IsFinished()) {
                state = ElementState.noError;
                return;
            }
            background.color = Color.Lerp(errorColor, unselectedColor,
                errorDecayTimer.GetPercentComplete());
            return;
        }

        if (state == ElementState.noError) {
            background.color = (transform.parent == originalParent) ? unselectedColor : selectedColor;
        }
    }

    /// <summary>
    /// Coroutine: both labels turn bold, then after delayToStart the roll clip plays and the back
    /// label returns to normal, and after 2/speed more seconds (0.5 at speed 4) the front label
    /// does too.
    /// </summary>
    public IEnumerator AnimateChange(float delayToStart, float delayToUnColor, float speed) {
            GetComponent<Animation>()["RollOverTile2"].speed = speed;
            frontLabel.fontStyle = FontStyles.Bold;
            backLabel.fontStyle = FontStyles.Bold;
            yield return new WaitForSeconds(delayToStart);
            GetComponent<Animation>().Play("RollOverTile2");
            backLabel.fontStyle = FontStyles.Normal;
            yield return new WaitForSeconds(2f/speed);
            frontLabel.fontStyle = FontStyles.Normal;
    }

    void Update() {
        UpdateColor();
    }

}
public enum ElementState {
    noError, error
}
