using UnityEngine;
using TMPro;

public class ProgressBarController : MonoBehaviour {
    public TMP_Text progressText;
    int numPages;

    public void Init(int pages) {
        numPages = pages;
    }

    public void UpdateProgress(int page) {
        progressText.text = string.Format("Question {0} of {1}", page + 1, numPages);
    }
}
