/*
 * Serializable data for ranking questions. QuestionSettings holds the prompt, the objects to rank,
 * per-round flip limits, a time limit and display options, while QuestionResponse and
 * ConfidenceResponse each hold one user's answer to a page. Question is a ScriptableObject asset
 * that pairs settings with collected responses and per-round rankings, and RecalculateFlipCount
 * sets flipsPerRound from how many objects there are.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//This implementation disobeys encapsulation and kicks over immutability


[Serializable]
public class QuestionSettings {
    public string text;
    public List<int> flipsPerRound;
    public List<string> objects;
    public int timeLimit = 90;
    public bool showPoints;
    public RankingType rankingType;
}

[Serializable]
public class QuestionResponse {
    public int page;
    public User user;
    public List<string> finalList;
    public List<string> initialList;

    /// <summary>
    /// The empty constructors allow creation without arguments, for example by deserialisers.
    /// </summary>
    public QuestionResponse() { }
    public QuestionResponse(int _page, User _user, List<string> _finalList, List<string> _initialList) {
        page = _page;
        user = _user;
        finalList = _finalList;
        initialList = _initialList;
    }
}


[Serializable]
public class ConfidenceResponse {
    public int page;
    public User user;
    public List<float> responses;

    public ConfidenceResponse() { }
    public ConfidenceResponse(int _page, User _user, List<float> _responses) {
        page = _page;
        user = _user;
        responses = _responses;
    }
}

[CreateAssetMenu]
[Serializable]
public class Question : ScriptableObject {
    public QuestionSettings settings;
    public List<QuestionResponse> responses = new List<QuestionResponse>();

    public List<List<string>> roundRankings = new List<List<string>>();

    public void RecalculateFlipCount() {
        // Each supported count sets three limits, except 3 objects, which sets two; 6 objects
        // gives 9, 2, 1.
        switch (settings.objects.Count) {
            case 3:
                settings.flipsPerRound = new List<int>() { 2, 1 };
                break;
            case 4:
                settings.flipsPerRound = new List<int>() { 4, 2, 1 };
                break;
            case 5:
                settings.flipsPerRound = new List<int>() { 6, 2, 1 };
                break;
            case 6:
                settings.flipsPerRound = new List<int>() { 9, 2, 1 };
                break;
            case 7:
                settings.flipsPerRound = new List<int>() { 12, 3, 1 };
                break;
            case 8:
                settings.flipsPerRound = new List<int>() { 16, 4, 1 };
                break;
            case 9:
                settings.flipsPerRound = new List<int>() { 20, 5, 1 };
                break;
            case 10:
                settings.flipsPerRound = new List<int>() { 25, 6, 1 };
                break;
            // Counts outside 3 to 10 leave flipsPerRound as it was and only log.
            default:
                Debug.Log("Not able to recaulculate Flip Count");
                break;
        }
    }
}

public enum RankingType { mostToLeast, leastToMost }
