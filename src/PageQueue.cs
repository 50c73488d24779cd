/*
 * Builds a flat schedule of pages from SessionSettings as three parallel lists (question, round,
 * ready) sharing one index, which GetPageFromQueue reads back as a tuple. serialLoad orders pages
 * question by question, otherwise round by round, and only round-0 pages start ready. Example: two
 * questions and 3 rounds without serialLoad give (Q1,0),(Q2,0),(Q1,1),(Q2,1),(Q1,2),(Q2,2).
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PageQueue : ScriptableObject {
    public SessionSettings settings;

    public List<Question> questions;
    public List<int> rounds;
    public List<bool> ready;

    public PageQueue(SessionSettings sessionSettings) {
        settings = sessionSettings;
        // Clearing first means the lists hold only this session's pages.
        ResetQueue();
        if (sessionSettings.serialLoad) {
            CreateQuestionIterationQueue(sessionSettings);
        } else {
            CreateRoundIterationQueue(sessionSettings);
        }
    }

    void ResetQueue() {
        questions = new List<Question>();
        rounds = new List<int>();
        ready = new List<bool>();
    }
    void CreateRoundIterationQueue(SessionSettings settings) {
        int numRounds = settings.numRounds;
        for (int i = 0; i < numRounds; i++) {
            for (int j = 0; j < settings.questions.Count; j++) {
                AddPageToQueue(settings.questions[j], i, i == 0);
            }
        }
    }
    void CreateQuestionIterationQueue(SessionSettings settings) {
        foreach(Question q in settings.questions) {
            for (int i = 0; i < settings.numRounds; i++) {
                AddPageToQueue(q, i, i == 0);
            }
        }
    }

    void AddPageToQueue(Question q, int round, bool r) {
        questions.Add(q);
        rounds.Add(round);
        ready.Add(r);
    }

    public (Question, int, bool) GetPageFromQueue(int queueID) {
        // A queueID outside 0 to count-1 throws from the list indexer.
        return (questions[queueID], rounds[queueID], ready[queueID]);
    }
}
