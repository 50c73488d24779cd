/*
 * Observer screen that joins the network as a client and mirrors the shared game state into a list
 * of detail rows. Each frame it first waits until the spawned GameStateInterface object can be
 * found, then grows its row list to match gameState.pageSettings and refreshes every row's text,
 * question number, round, page number and response count, plus the user count in the subheader.
 * Rows are added but never removed, so if the page count shrinks, surplus rows keep their last
 * values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class ModeratorController : MonoBehaviour {

    [Header("Object References")]
    public List<Question> questions;

    [Header("In Game References")]
    public GameStateInterface gameState;
    public DatabaseAccessor database;
    public Player player;
    [SerializeField]
    User user;
    public NewNetworkManager network;

    public Transform listContentParent;
    public GameObject questionDetailViewPrefab;
    public TMP_Text subheader;


    [SerializeField]
    List<QuestionDetailViewController> listElements;

    void Start() {
        network.StartClient();
        listElements = new List<QuestionDetailViewController>();
        user = new User();
        user.AssignUniqueID();
        user.username = "moderator-observer";
    }

    void Update() {
        if (gameState == null) {
            TryFindGameState();
            return;
        }
        MaybeUpdateDisplay();
    }

    public void TryFindGameState() {
        // Only finds an instantiated copy carrying exactly this clone name; until then Update
        // keeps retrying and draws nothing.
        GameObject gameStateObj = GameObject.Find("GameStateInterface(Clone)");
        if (gameStateObj != null) {
            gameState = gameStateObj.GetComponent<GameStateInterface>();
        }
    }

    void MaybeUpdateDisplay() {
        for (int i = 0; i < gameState.pageSettings.Count; i++) {
            if (listElements.Count <= i) {
                QuestionDetailViewController newDetailView = Instantiate(questionDetailViewPrefab, listContentParent).GetComponent<QuestionDetailViewController>();
                listElements.Add(newDetailView);
            }
            QuestionDetailViewController elem = listElements[i];
            // Question ids, rounds and page indexes are shown 1-based.
            elem.SetQuestionDetails(
                gameState.pageSettings[i].text,
                gameState.pageQuestionIDs[i] + 1,
                gameState.pageRounds[i] + 1,
                i + 1,
                gameState.responsesReceivedToPage[i]
            );
        }
        subheader.text = string.Format("Moderator Interface    |    Users Online: {0}", gameState.numUsers - 1);

    }
}
