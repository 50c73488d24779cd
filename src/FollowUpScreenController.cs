using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// After a ranking, asks how confident the player is: one question row with a slider each.
/// </summary>
public class FollowUpScreenController : MonoBehaviour {
    public GameObject questionPrefab;
    public Transform questionParent;
    List<Slider> sliders = new List<Slider>();

    public void EnableTopQuestion(string top, RankingType rankingType) {
        SetQuestions(ExtremeQuestion(top, rankingType == RankingType.mostToLeast));
    }

    public void EnableTopAndBotQuestion(string top, string bot, RankingType rankingType) {
        bool mostFirst = rankingType == RankingType.mostToLeast;
        SetQuestions(ExtremeQuestion(top, mostFirst), ExtremeQuestion(bot, !mostFirst));
    }

    public void EnableScaledRanking(List<string> order) {
        SetQuestions(order.Select(item => string.Format("How confident are you of the place of {0}?", item)).ToArray());
    }

    public List<float> GetResponses() {
        return sliders.Select(s => s.value).ToList();
    }

    string ExtremeQuestion(string item, bool most) {
        return string.Format("How confident are you that {0} is the {1}?", item, most ? "most" : "least");
    }

    void SetQuestions(params string[] questions) {
        for (int i = questionParent.childCount - 1; i >= 0; i--) {
            Destroy(questionParent.GetChild(i).gameObject);
        }
        sliders = questions.Select(question => {
            GameObject row = Instantiate(questionPrefab, questionParent);
            row.GetComponentInChildren<TMP_Text>(true).text = question;
            return row.GetComponentInChildren<Slider>(true);
        }).ToList();
    }
}
