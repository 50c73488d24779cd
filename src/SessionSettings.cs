/*
 * ScriptableObject asset describing a session: which questions run and in what order (serialLoad,
 * read by PageQueue), how many rounds, responses per round, the follow-up question type and how
 * responses are aggregated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public enum FollowUpQuestionType { none, top, topBot, scaledRanking }

[Serializable]
[CreateAssetMenu]
public class SessionSettings : ScriptableObject
{
    public bool serialLoad;
    public List<Question> questions = new List<Question>();
    public int responsesPerRound = 3;
    public int numRounds = 3;
    public FollowUpQuestionType followUpQuestion;

    public AggregationMechanism aggregationMechanism;
    [Header("Aggregation Settings")]
    public int hyperswarmSize = 3;
    public int bootstrappingSamples = 5;
}

public enum AggregationMechanism { hyperswarm, bootstrapping }
