using UnityEngine;
using TMPro;

public class QuestionDetailViewController : MonoBehaviour {
    public TMP_Text detailText;

    public void SetQuestionDetails(string text, int questionNumber, int round, int page, int responses) {
        detailText.text = string.Format("Page {0}: Q{1}, Round {2}, {3} responses | {4}", page, questionNumber, round, responses, text);
    }
}
