using Mirror;
using UnityEngine;

public struct RankingMessage : NetworkMessage {
    public QuestionResponse response;
}

public struct ConfidenceMessage : NetworkMessage {
    public ConfidenceResponse response;
}

/// <summary>
/// The local player: the flip chart sends its responses to the server through it.
/// </summary>
public class Player : NetworkBehaviour {
    public override void OnStartLocalPlayer() {
        FindObjectOfType<FlipChartController>(true).SetupPlayerReference(this);
    }

    public void LogRankingMessage(QuestionResponse response) {
        NetworkClient.Send(new RankingMessage { response = response });
    }

    public void LogConfidenceMessage(ConfidenceResponse response) {
        NetworkClient.Send(new ConfidenceMessage { response = response });
    }
}
