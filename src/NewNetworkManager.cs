using Mirror;
using UnityEngine;

/// <summary>
/// On the server: makes and spawns the game state with the database, passes it the players'
/// responses and counts the connected clients.
/// </summary>
public class NewNetworkManager : NetworkManager {
    public GameObject gameStatePrefab;
    public DatabaseAccessor database;
    GameStateInterface gameState;

    public override void OnStartServer() {
        gameState = Instantiate(gameStatePrefab).GetComponent<GameStateInterface>();
        database.gameObject.SetActive(true);
        database.Init();
        gameState.database = database;
        NetworkServer.Spawn(gameState.gameObject);

        NetworkServer.RegisterHandler<RankingMessage>((conn, message) => gameState.AddResponse(message.response));
        NetworkServer.RegisterHandler<ConfidenceMessage>((conn, message) => gameState.AddConfidenceResponse(message.response));
    }

    public override void OnServerConnect(NetworkConnection conn) {
        gameState.numUsers++;
    }

    public override void OnServerDisconnect(NetworkConnection conn) {
        gameState.numUsers--;
    }
}
