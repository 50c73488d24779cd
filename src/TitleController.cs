/*
 * Drives the title screen. On Start it disables the submit button, hides the flip chart and starts
 * the network client. Typing enables submit only while the name is non-empty. Submitting greets
 * the user, creates a User with a unique id, finds the spawned GameStateInterface by its clone
 * name, then shows and starts the flip chart and sets the animator's "Username Entered" flag.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Firebase;
using Mirror;

public class TitleController : MonoBehaviour {
    Animator animator;

    public FlipChartController flipChart;
    
    InputField usernameInput;
    Button submitButton;

    public User user;
    public DatabaseAccessor database;
    public NewNetworkManager network;
    public GameStateInterface gameState;

    public TMP_Text usernameQuestion;

    void Start() {
        animator = GetComponent<Animator>();
        usernameInput = GetComponentInChildren<InputField>();
        submitButton = GetComponentInChildren<Button>();

        // Stays disabled until OnUpdateUsername sees at least one character.
        submitButton.interactable = false;

        flipChart.gameObject.SetActive(false);

        network.StartClient();

    }

    void Update() {
    }

    public void OnUpdateUsername(string username) {
        if (username.Length > 0) {
            submitButton.interactable = true;
        }
        else {
            submitButton.interactable = false;
        }
    }

    public void OnSubmitUsername() {
        usernameQuestion.text = "Welcome, " + usernameInput.text + ".";
        user = new User();
        user.AssignUniqueID();
        user.username = usernameInput.text;

        // The network-spawned GameStateInterface must exist by submit time; if Find returns null,
        // the GetComponent call throws.
        gameState = GameObject.Find("GameStateInterface(Clone)").GetComponent<GameStateInterface>();

        flipChart.gameObject.SetActive(true);
        flipChart.Init(user);
        flipChart.LoadStart();
        animator.SetBool("Username Entered", true);
    }
}
