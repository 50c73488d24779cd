using UnityEngine;
using TMPro;

public class CounterController : MonoBehaviour {
    public TMP_Text counterText;
    public int maxFlips;

    public void Init(int _maxFlips) {
        maxFlips = _maxFlips;
        RedrawFlips(0);
    }

    public void RedrawFlips(int flips) {
        counterText.text = string.Format("{0} of {1} flips used", flips, maxFlips);
    }
}
