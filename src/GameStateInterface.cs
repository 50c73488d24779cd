using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;

/// <summary>
/// The session's shared state: the server builds one page per question per round from the session
/// settings and opens later rounds as rankings come in; every client reads it.
/// </summary>
public class GameStateInterface : NetworkBehaviour {
    [SyncVar] public SessionSettings sessionSettings;
    [SyncVar] public int maxTime = 90;
    [SyncVar] public bool showPoints;

    [SyncVar] public List<QuestionSettings> pageSettings = new List<QuestionSettings>();
    [SyncVar] public List<string> pageTexts = new List<string>();
    [SyncVar] public List<List<string>> pageRankings = new List<List<string>>();
    [SyncVar] public List<int> pageRounds = new List<int>();
    [SyncVar] public List<int> pageQuestionIDs = new List<int>();
    [SyncVar] public List<int> flipsPerRound = new List<int>();
    [SyncVar] public List<int> responsesReceivedToPage = new List<int>();
    [SyncVar] public List<bool> pageReady = new List<bool>();
    [SyncVar] public int minResponsesToNextRound;
    [SyncVar] public int activePageID;
    [SyncVar] public int numUsers;

    public DatabaseAccessor database;

    public override void OnStartServer() {
        PageQueue queue = new PageQueue(sessionSettings);
        for (int i = 0; i < queue.questions.Count; i++) {
            (Question question, int round, bool ready) = queue.GetPageFromQueue(i);
            pageSettings.Add(question.settings);
            pageTexts.Add(question.settings.text);
            pageRankings.Add(question.settings.objects);
            pageRounds.Add(round);
            pageQuestionIDs.Add(sessionSettings.questions.IndexOf(question));
            flipsPerRound.Add(question.settings.flipsPerRound[round]);
            responsesReceivedToPage.Add(0);
            pageReady.Add(ready);
        }
        minResponsesToNextRound = sessionSettings.responsesPerRound;
        UpdateActivePage();
    }

    /// <summary>
    /// Once a page has minResponsesToNextRound rankings, the same question's next page opens.
    /// </summary>
    public void AddResponse(QuestionResponse response) {
        int questionID = pageQuestionIDs[response.page];
        sessionSettings.questions[questionID].responses.Add(response);
        responsesReceivedToPage[response.page]++;
        database.AddQuestionResponse(response);

        if (responsesReceivedToPage[response.page] >= minResponsesToNextRound) {
            int nextPage = pageQuestionIDs.FindIndex(response.page + 1, id => id == questionID);
            if (nextPage >= 0) {
                pageReady[nextPage] = true;
            }
            UpdateActivePage();
        }
    }

    public void AddConfidenceResponse(ConfidenceResponse response) {
        database.AddConfidenceResponse(response);
    }

    /// <summary>
    /// The active page is the last of the leading run of ready pages.
    /// </summary>
    void UpdateActivePage() {
        int firstWaiting = pageReady.IndexOf(false);
        activePageID = (firstWaiting < 0 ? pageReady.Count : firstWaiting) - 1;
    }

    public bool IsFinished(int page) {
        return page == pageSettings.Count - 1;
    }

    public int FindLastInstanceOfQuestion(int page) {
        for (int i = page - 1; i >= 0; i--) {
            if (pageQuestionIDs[i] == pageQuestionIDs[page]) {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// The rankings that opening the page waits on: those of the question's previous page.
    /// </summary>
    public int GetNumResponsesToPage(int page) {
        return responsesReceivedToPage[FindLastInstanceOfQuestion(page)];
    }

    /// <summary>
    /// Round 0 lists the items as given. Later rounds order them by their summed positions in the
    /// other players' rankings of the question's previous page, lowest first, ties in listed order.
    /// </summary>
    public List<string> GetPageRanking(int page, User user) {
        if (pageRounds[page] == 0) {
            return pageRankings[page];
        }
        int lastPage = FindLastInstanceOfQuestion(page);
        List<List<string>> rankings = SampleRankings(sessionSettings.questions[pageQuestionIDs[page]].responses
            .Where(r => r.page == lastPage && r.user.id != user.id)
            .Select(r => r.finalList).ToList());
        return pageRankings[page].OrderBy(item => rankings.Sum(r => r.IndexOf(item))).ToList();
    }

    /// <summary>
    /// Hyperswarm takes a random hyperswarmSize of the rankings; bootstrapping pools
    /// bootstrappingSamples resamples of them, each drawn with replacement.
    /// </summary>
    List<List<string>> SampleRankings(List<List<string>> rankings) {
        if (sessionSettings.aggregationMechanism == AggregationMechanism.hyperswarm) {
            return rankings.OrderBy(r => Random.Range(0f, 1f)).Take(sessionSettings.hyperswarmSize).ToList();
        }
        return Enumerable.Range(0, sessionSettings.bootstrappingSamples * rankings.Count)
            .Select(i => rankings[Random.Range(0, rankings.Count)]).ToList();
    }

    /// <summary>
    /// The other players' rankings that GetPageRanking combines: the player's own is left out.
    /// </summary>
    public int GetNumResponsesInAggregation(int page) {
        int others = GetNumResponsesToPage(page) - 1;
        if (sessionSettings.aggregationMechanism == AggregationMechanism.hyperswarm) {
            return Mathf.Min(others, sessionSettings.hyperswarmSize);
        }
        return others;
    }
}
