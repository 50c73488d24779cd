/*
 * Drives one player's FlipChart screen, from the example walkthrough through each page's ranking,
 * the optional follow-up question and the wait between rounds, to the end panel. Pages are read by
 * index from the shared GameStateInterface. currentPage is only ever advanced by LoadNextPage,
 * which refreshes the page data, then the texts, timer and progress, then the draggable list.
 * Submitted rankings and confidence answers go to the Player for logging. The user's own
 * submissions are kept per question ID so that a later round can open on them before the group
 * ranking is animated in. Update polls the timer and, while the wait screen is up, the game
 * state's active page.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.UI.Extensions;
using System; 

public class FlipChartController : MonoBehaviour 
{
    [Header("Object References")]
    public Question currentQuestion; 
    /// <summary>
    /// The user's stored ranking for the current page's question, refreshed only on pages whose
    /// round is above 0.
    /// </summary>
    private List<string> userResponsesToLastRound;
    /// <summary>
    /// The ranking the game state gives this user for the current page; for later rounds it is the
    /// target order of the group animation.
    /// </summary>
    private List<string> newPageOrder;

    [Header("In Game References")]
    private RoundCounterController counterController;
    private InstructionController instructionController;
    public GameStateInterface gameState;
    public DatabaseAccessor database;

    public Player player; 
    public User user; 

    /// <summary>
    /// -1 means no page is loaded yet, so the first LoadNextPage lands on page 0.
    /// </summary>
    [SerializeField]int currentPage = -1;

    /// <summary>
    /// Indexed by question ID, not page index; each slot holds the user's latest submitted order
    /// for that question.
    /// </summary>
    List<List<string>> lastResponsesToQuestions = new List<List<string>>(); 

    [Header("Preset References")]
    public QuestionSettings exampleQuestion; 
    public ListController listController;
    public CounterController arrowCounter; 
    public TimerController timer;
    public TMP_Text questionFrontText;
    public TMP_Text questionBackText; 
    public GameObject endPanel;
    public WaitScreenController waitScreen; 
    public Transform scrollViewTransform;
    public ButtonController buttonController; 
    public NewRoundScreenController newRoundScreen;
    public GroupCursorController groupCursor;
    public GameObject disableUIScreen;
    public FollowUpScreenController followUpScreen; 

    Animator animator; 

    public AudioClip flipSound; 
    AudioSource audioSource; 

    public GlassPaneController glassPane;
    public ProgressBarController progressBar; 

    /// <summary>
    /// Must run before the other methods, since it caches the child controllers, animator, game
    /// state and audio source they use.
    /// </summary>
    public void Init(User u)
    {
        user = u; 

        counterController = this.GetComponentInChildren<RoundCounterController>();
        counterController.Init();

        instructionController = this.GetComponentInChildren<InstructionController>();
        instructionController.Init();

        // Found by its instantiated object name, so that object must exist in the scene under
        // exactly this name.
        gameState = GameObject.Find("GameStateInterface(Clone)").GetComponent<GameStateInterface>(); 
        animator = this.GetComponent<Animator>();

        waitScreen.gameObject.SetActive(false); 

        audioSource = GameObject.Find("Audio Source").GetComponent<AudioSource>();
    }

    /// <summary>
    /// Polls every frame: it leaves the wait screen as soon as the game state activates a later
    /// page, and it submits whenever the timer reports finished.
    /// </summary>
    void Update()
    {
        if (waitScreen.gameObject.activeSelf && NextPageReady())
        {
            // This means we're being held on the wait screen 
            animator.SetBool("Waiting For Responses", false); 
            waitScreen.gameObject.SetActive(false);
            LoadNextPage(); 
        }

        // Ends the page without the player pressing submit.
        if (timer.IsFinished())
        {
            SubmitRanking();
        }
    }


    public void SetupPlayerReference(Player p)
    {
        player = p; 
    }

    /// <summary>
    /// Sets up the tutorial view on the example question: page -1, a 1-second timer, the first
    /// round's flip count, and scrolling and buttons disabled so only the demo can move tiles.
    /// </summary>
    public async void LoadStart()
    {
        listController.Init(exampleQuestion.objects, false);     
        arrowCounter.Init(exampleQuestion.flipsPerRound[0]); 

        currentPage = -1;
        timer.Init(1, true);
        SetInstructionView();

        // Shifts the list 500 units down for the example layout.
        scrollViewTransform.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -500);

        questionFrontText.text = exampleQuestion.text; 
        counterController.frontText.text = "Example Question"; 
        instructionController.SetOverviewInstructions(); 

        buttonController.DisableAllButtons(); 
        scrollViewTransform.GetComponent<ScrollRect>().enabled = false;

        await this.AwaitSeconds(0.5f);
    }

    public void ShowExampleReorder()
    {
        groupCursor.SetMode(CursorMode.cursor);
        groupCursor.DemonstrateReorder(listController.GetListElements(), exampleQuestion.objects, buttonController.beginButton, animator); 
        instructionController.SetOverviewInstructions2();
        animator.SetTrigger("Animate"); 
    }

    /// <summary>
    /// Plays the Begin animation, waits 1.75 s, then loads pageID; because LoadNextPage increments
    /// first, pageID 0 is stored as -1 and ends up on 0.
    /// </summary>
    public async void LoadQuestion(int pageID)
    {
        animator.SetTrigger("Begin"); 
        await this.AwaitSeconds(1.75f);

        scrollViewTransform.GetComponent<ScrollRect>().enabled = true;

        listController.Init(gameState.pageRankings[pageID], gameState.showPoints);
        arrowCounter.Init(gameState.flipsPerRound[pageID]);

        // this is to offset it turning forward 
        currentPage = pageID - 1; 
        LoadNextPage();
    }

    /// <summary>
    /// Builds the output one slot at a time, each time taking one of the first maxMovement items
    /// still left. With [A,B,C,D] and maxMovement 2, slot 0 is A or B. With maxMovement 1 the order
    /// is unchanged, and with maxMovement equal to the count any permutation can come out. An empty
    /// list gives an empty list.
    /// </summary>
    public List<string> RandomizeOrder(List<string> elementOrder, int maxMovement)
    {
        List<string> newOrder = new List<string>();
        List<string> duplicateOrder = new List<string>(elementOrder);

        int num = duplicateOrder.Count;

        for (int i = 0; i < num; i++)
        {
            // The upper bound shrinks with the remaining items so the index stays in range near
            // the end.
            int randomIndex = UnityEngine.Random.Range(0, UnityEngine.Mathf.Min(maxMovement, num-i)); // Random.Range a <= index < b
            newOrder.Add(duplicateOrder[randomIndex]);
            duplicateOrder.RemoveAt(randomIndex);
        }

        return newOrder; 
    }

    /// <summary>
    /// Checks in this order: end screen if the game state says this was the last page, the next
    /// page if it is already active, otherwise the wait screen, which Update leaves later.
    /// </summary>
    void FinishQuestion()
    {
        Debug.Log("Ranking Logged.");

        if (gameState.IsFinished(currentPage))
        {
            LoadEndScreen(); 
        }
        else if (NextPageReady())
        {
            LoadNextPage();
        }
        else
        {
            EnterWaitScreen();
        }
    }

    /// <summary>
    /// Logs the follow-up answers for the current page, lets the submit animation play for one
    /// second, then continues as after a ranking.
    /// </summary>
    public async void SubmitConfidencePage()
    {
        List<float> confidenceResponses = followUpScreen.GetResponses();

        ConfidenceResponse response = new ConfidenceResponse(
            _page: currentPage,
            _user: user, 
            _responses: confidenceResponses);
        player.LogConfidenceMessage(response); 

        animator.SetTrigger("Submit Confidence");
        await this.AwaitSeconds(1.0f); 

        // Runs before the screen is hidden, so currentPage advances here if the next page is
        // ready.
        FinishQuestion();
        followUpScreen.gameObject.SetActive(false);
    }

    /// <summary>
    /// Reads the list's current move as the final order and its first recorded move as the initial
    /// order. It stores the order under the page's question ID, logs it, and then either finishes
    /// the page or opens the follow-up screen the session is set to.
    /// </summary>
    public void SubmitRanking()
    {
        List<string> currentOrder = listController.moveHistory.GetCurrentMove();

        // We are adding one more response
        while (lastResponsesToQuestions.Count <= gameState.pageQuestionIDs[currentPage])
        {
            // Pads with empty lists until the question ID is a valid index; for ID 3 and a count
            // of 1, three lists are added.
            lastResponsesToQuestions.Add(new List<string>()); 
        }
        Debug.Log(string.Format("Submitting User Ranking: {0}, {1}, {2}",user.username, lastResponsesToQuestions.Count, gameState.pageQuestionIDs[currentPage])); 

        lastResponsesToQuestions[gameState.pageQuestionIDs[currentPage]] = currentOrder; 

        // The page sent is currentPage, so this must run before FinishQuestion advances it.
        QuestionResponse response = new QuestionResponse(
            _page: currentPage, 
            _user: user,
            _finalList: currentOrder,
            _initialList: listController.moveHistory.GetMoveHistory()[0]);
        player.LogRankingMessage(response);

        // The animator gets both the follow-up type as an int and a flag for whether there is one
        // at all.
        animator.SetInteger("Follow Up Question Type", (int) gameState.sessionSettings.followUpQuestion); 
        animator.SetBool("Show Confidence Question", gameState.sessionSettings.followUpQuestion != FollowUpQuestionType.none);
        animator.SetTrigger("Submit Ranking");

        // Without a follow-up question the page ends at once; otherwise it ends later in
        // SubmitConfidencePage.
        if (gameState.sessionSettings.followUpQuestion == FollowUpQuestionType.none)
        {
            FinishQuestion();
        }
        else 
        {
            followUpScreen.gameObject.SetActive(true);
            Debug.Log("Played Reset"); 
            timer.Stop(); 

            if (gameState.sessionSettings.followUpQuestion == FollowUpQuestionType.top)
            {
                followUpScreen.EnableTopQuestion(currentOrder[0], gameState.pageSettings[currentPage].rankingType); 
            }
            else if (gameState.sessionSettings.followUpQuestion == FollowUpQuestionType.topBot)
            {
                followUpScreen.EnableTopAndBotQuestion(currentOrder[0], currentOrder[currentOrder.Count-1], gameState.pageSettings[currentPage].rankingType);
            }
            else if (gameState.sessionSettings.followUpQuestion == FollowUpQuestionType.scaledRanking)
            {
                followUpScreen.EnableScaledRanking(currentOrder); 
            }
        }
    }

    public void LoadConfidenceQuestion()
    {

    }

    /// <summary>
    /// True once the game state's active page is past the local one; with currentPage 2 and
    /// activePageID 3 it is ready.
    /// </summary>
    bool NextPageReady()
    {
        return gameState.activePageID > currentPage; 
    }

    /// <summary>
    /// Stops the timer and shows how many responses are still needed before the next page: with a
    /// minimum of 5 and 3 received, it shows 2.
    /// </summary>
    void EnterWaitScreen()
    {
        animator.SetBool("Waiting For Responses", true);
        timer.Stop();

        waitScreen.SetActive(true, gameState);

        // Counts responses to the page after the active one.
        int num = gameState.GetNumResponsesToPage(gameState.activePageID + 1); 
        waitScreen.UpdateWaitScreenText(gameState.minResponsesToNextRound - num);
    }

    void LoadEndScreen()
    {
        endPanel.SetActive(true); 
        this.gameObject.SetActive(false); 
    }

    /// <summary>
    /// Waits the given time through a Unity WaitForSeconds yield.
    /// </summary>
    IEnumerator AwaitSeconds(float time)
    {
        yield return new WaitForSeconds(time);
    }

    /// <summary>
    /// Needs currentPage of at least 1 because it compares with the previous page.
    /// </summary>
    void SetQuestionAndCounterTexts()
    {
        buttonController.DisableAllButtons();

        questionFrontText.text = string.Format("Q{0}: {1}", gameState.pageQuestionIDs[currentPage] + 1, gameState.pageTexts[currentPage]); 

        // The round counters change only when the round differs from the previous page's, so pages
        // within one round keep the same counter.
        if (gameState.pageRounds[currentPage - 1] != gameState.pageRounds[currentPage])
        {
            counterController.SetBackText(gameState.pageRounds[currentPage-1]);
            counterController.SetFrontText(gameState.pageRounds[currentPage]);
        }
    }

    /// <summary>
    /// Must run before SetPageContext and SetFlipChartContext, which read newPageOrder and
    /// userResponsesToLastRound.
    /// </summary>
    void UpdatePageVariables()
    {
        newPageOrder = gameState.GetPageRanking(currentPage, user);  
            
        if (gameState.pageRounds[currentPage] > 0)
        {
            // Throws if no ranking for this question was submitted before, since the slot would
            // not exist.
            userResponsesToLastRound = lastResponsesToQuestions[gameState.pageQuestionIDs[currentPage]];
        }

        animator.SetInteger("Round ID", gameState.pageRounds[currentPage]); 
    }

    /// <summary>
    /// Page 0 sets up the progress bar and texts directly. Later pages first play the new-round
    /// animation when the round number goes up.
    /// </summary>
    async void SetPageContext()
    {
        if (currentPage > 0)
        {
            if (gameState.pageRounds[currentPage] > gameState.pageRounds[currentPage-1])
            {
                animator.SetTrigger("Show New Round");
                await this.AwaitSeconds(0.75f); // Let the switching animation finish 
            }
            SetQuestionAndCounterTexts(); 
        }
        else
        {
            // The bar is sized by the number of page settings, once, on the first page.
            progressBar.Init(gameState.pageSettings.Count); 
            questionFrontText.text = string.Format("Q{0}: {1}", gameState.pageQuestionIDs[currentPage] + 1, gameState.pageTexts[currentPage]); 
            counterController.SetFrontText(gameState.pageRounds[currentPage]);
        }

        progressBar.UpdateProgress(currentPage); 
        SetInstructionsPage1(); 
        // Resets the timer to the game's max time for each page.
        timer.Init(gameState.maxTime, true);

        timer.UpdateDisplay(); 

        waitScreen.gameObject.SetActive(false);
    }

    /// <summary>
    /// Sets this page's flip limit and fills the list.
    /// </summary>
    void SetFlipChartContext()
    {
        arrowCounter.Init(gameState.flipsPerRound[currentPage]);

        // A later round opens on the user's own previous ranking so AnimateRoundTransition can
        // move it into the group order; round 0 opens on the page order.
        if (gameState.pageRounds[currentPage] > 0)
        {
            listController.LoadNewList(userResponsesToLastRound, gameState.showPoints);
        }
        else
        {
            listController.LoadNewList(newPageOrder, gameState.showPoints);
        }
    }

    async void LoadNextPage()
    {
        currentPage++;
        UpdatePageVariables(); 
        // Not awaited, so SetFlipChartContext runs while any new-round wait in SetPageContext is
        // still pending.
        SetPageContext(); 
        SetFlipChartContext(); 
    }

    /// <summary>
    /// On round 0 there is no previous ranking, so nothing is animated.
    /// </summary>
    public void AnimateRoundTransition()
    {
        if (gameState.pageRounds[currentPage] == 0)
        {
            return;
        }

        timer.Pause(true);
        scrollViewTransform.GetComponent<ScrollRect>().enabled = false; 
        // The cursor moves tiles from the user's last ranking to the group order, so the flip
        // limit is lifted for the demo and restored in GetStartedOnNewRound.
        listController.enforceFlipLimit = false; 
        groupCursor.SetMode(CursorMode.gantry);
        groupCursor.ReorderList(listController.GetListElements(), userResponsesToLastRound, newPageOrder, buttonController.getStartedButton, animator); 
        buttonController.getStartedButton.interactable = false; 
    }

    /// <summary>
    /// Called after the round intro to show the group ranking and swap in the second polled
    /// instruction text.
    /// </summary>
    public void ShowGroupRanking()
    {
        animator.SetTrigger("Show Group Ranking");  
        AnimateRoundTransition();     
        instructionController.SetPolledInstructions2();
    }

    /// <summary>
    /// Reloads the list from its current order so the group ranking becomes the start point for
    /// counting flips, then gives control and the running timer back to the player.
    /// </summary>
    public void GetStartedOnNewRound()
    {
        listController.enforceFlipLimit = true; 
        listController.LoadNewList(listController.GetCurrentOrder(), gameState.showPoints); 
        listController.UpdateFlipCount(); 

        timer.transform.parent.gameObject.SetActive(true); 
        scrollViewTransform.GetComponent<ScrollRect>().enabled = true; 
        scrollViewTransform.GetComponent<ReorderableList>().IsDraggable = true; 

        animator.SetTrigger("Expand");

        buttonController.EnableControlButtons(); 
        timer.Pause(false);
        instructionController.ToggleInstructions(false);
        disableUIScreen.SetActive(false); 
    }

    /// <summary>
    /// Waits the given time, then resumes the paused timer.
    /// </summary>
    IEnumerator AwaitAnimationEnd(float time)
    {
        yield return new WaitForSeconds(time);
        timer.Pause(false);
    }

    public void SetInstructionView()
    {
        timer.transform.parent.gameObject.SetActive(false); 
        instructionController.ToggleInstructions(true); 
    }

    /// <summary>
    /// Switches to the instruction view and picks the text by round.
    /// </summary>
    public void SetInstructionsPage1()
    {
        SetInstructionView();

        if (gameState.pageRounds[currentPage] > 0)
        {
            // Counts flips between the user's last ranking and the group order; the value is
            // passed on for SetPolledInstructions2 to show.
            int numFlipsToMake = listController.CalculateFlips(userResponsesToLastRound, newPageOrder);
            
            string ord = "USER RANKING OLD: "; 
            foreach (string s in userResponsesToLastRound)
            {
                ord += "\n   " + s; 
            }
            ord += "\n\n New: "; 
            foreach (string s in newPageOrder)
            {
                ord += "\n   " + s; 
            }
            ord += string.Format("\n\n num Flips total: {0}", numFlipsToMake); 
            Debug.Log(ord); 

            instructionController.SetPolledInstructions1(
                gameState.pageRounds[currentPage],
                gameState.GetNumResponsesInAggregation(currentPage), 
                newPageOrder,
                gameState.flipsPerRound[currentPage],
                numFlipsToMake
                ); 
        }
        else
        {
            instructionController.SetDefaultInstructions(gameState.flipsPerRound[currentPage]); 
        }

    }

    /// <summary>
    /// Round 0 pages get a full random shuffle of the page's ranking. Later rounds reuse the
    /// ranking stored at the index the game state returns for this question's last instance.
    /// </summary>
    List<string> GetPageOrder(int pageID)
    {
        if (gameState.pageRounds[pageID] == 0)
        {
            // maxMovement equals the count, so any order can come out.
            return RandomizeOrder(gameState.pageRankings[pageID], gameState.pageRankings[pageID].Count); 
        }
        else 
        {
            int pIndex = gameState.FindLastInstanceOfQuestion(pageID); 
            return gameState.pageRankings[pIndex]; 
        }
    }

    /// <summary>
    /// Plays the flip clip once on the shared audio source found in Init.
    /// </summary>
    void PlayFlipSound()
    {
        audioSource.PlayOneShot(flipSound);
    }
}
