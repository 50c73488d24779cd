/*
 * Tests the game's controllers, session state and list helpers directly inside the test process.
 * Scene tests rebuild the player scene through PlayerScene, which clears Frames first, so each
 * test starts fresh. GameState builds a server-side GameStateInterface over two questions with its
 * own database file. The other tests build single components or plain objects. Checks that depend
 * on time step frames for real time through StepFor. The Job14 tests fix the flip-counting,
 * shuffling and undo rules that the session screens rely on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;

/// <summary>The rules the jobs rest on, run in this process on the engine stand-in's frames.</summary>
public class RuleTests {
    /// <summary>
    /// Builds a List&lt;string&gt; from the arguments, so expectations compare element by element
    /// with the lists the code returns.
    /// </summary>
    static List<string> L(params string[] items) => items.ToList();

    /// <summary>The player scene of the start, its title done and the flip chart shown.</summary>
    static T PlayerScene<T>() where T : UnityEngine.Object {
        // Clearing first keeps scenes from earlier tests out of the lookups, and the one Step
        // after building runs a frame before anything is searched for.
        Frames.Clear();
        Scenes.Player("localhost", 1);
        Frames.Step();
        // Passing true to FindObjectOfType includes inactive objects. That is why the flip chart
        // can be found here and switched on, and why the returned T may itself be inactive.
        UnityEngine.Object.FindObjectOfType<FlipChartController>(true).gameObject.SetActive(true);
        return UnityEngine.Object.FindObjectOfType<T>(true);
    }

    /// <summary>
    /// Finds the tile by its name, so an unknown name makes Find return null and the call throw.
    /// The frame stepped afterwards lets the list react to the drop before the test reads it.
    /// </summary>
    static void Drop(ListController list, string item, int position) {
        list.GetComponent<ReorderableList>().Drop(list.GetListElements().Find(e => e.name == item).gameObject, position);
        Frames.Step();
    }

    [Fact]
    public void DropOverTheLimitIsUndoneWhenIllegalMovesRevert() {
        // Four tiles and a two-flip limit; a flip counts one item jumped forward, as the
        // CalculateFlips test shows.
        ListController list = PlayerScene<ListController>();
        list.Init(L("A", "B", "C", "D"), false);
        list.counter.Init(2);
        list.GetComponent<ReorderableList>().IsDraggable = true;
        // With illegalMoveReverts set, a drop past the limit is expected to be undone, not kept.
        list.illegalMoveReverts = true;

        // Moving D from index 3 to 0 jumps A, B and C, which is three flips against a limit of
        // two. So the order stays as it was and there is nothing to undo.
        Drop(list, "D", 0);
        Assert.Equal(L("A", "B", "C", "D"), list.GetCurrentOrder());
        Assert.False(list.undoButton.interactable);

        // Moving D to index 1 jumps only B and C, exactly two flips, so the move is kept and the
        // counter reads full.
        Drop(list, "D", 1);
        Assert.Equal(L("A", "D", "B", "C"), list.GetCurrentOrder());
        Assert.Equal("2 of 2 flips used", list.counter.counterText.text);
        ListElement moved = list.GetListElements().Find(e => e.name == "D");
        // The moved tile is expected to carry two images under its arrow parent, matching its two
        // flips.
        Assert.Equal(2, moved.arrowParent.GetComponentsInChildren<Image>().Length);
    }

    static GameStateInterface GameState(bool serialLoad, AggregationMechanism mechanism) {
        // Each call points FIREBASE_DATABASE_FILE at a new temp file name before Init, so states
        // built by different tests never share stored data.
        Environment.SetEnvironmentVariable("FIREBASE_DATABASE_FILE", Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json"));
        var settings = new SessionSettings { serialLoad = serialLoad, numRounds = 2, responsesPerRound = 2, aggregationMechanism = mechanism };
        // Question 0 has four items and question 1 has two. Both allow two flips in round one and
        // one in round two.
        foreach (List<string> items in new[] { L("a", "b", "c", "d"), L("x", "y") }) {
            settings.questions.Add(new Question { settings = new QuestionSettings { text = "?", objects = items, flipsPerRound = new List<int> { 2, 1 } } });
        }
        GameStateInterface state = new GameObject("GameStateInterface").AddComponent<GameStateInterface>();
        state.sessionSettings = settings;
        state.database = new GameObject("Database").AddComponent<DatabaseAccessor>();
        state.database.Init();
        // OnStartServer runs last, after the settings and database are set, because the page queue
        // is read from them right after.
        state.OnStartServer();
        return state;
    }

    /// <summary>
    /// Every ranking answers question 0 from the start order a, b, c, d. The id equals the name, so
    /// the players can be told apart when rankings are combined.
    /// </summary>
    static QuestionResponse Ranking(string user, params string[] order) =>
        new QuestionResponse(0, new User { username = user, id = user }, L(order), L("a", "b", "c", "d"));

    /// <summary>
    /// Without serialLoad the pages alternate between the questions within each round, and the
    /// first active page is 1. With serialLoad each question's two rounds follow each other, and
    /// the first active page is 0.
    /// </summary>
    [Theory]
    [InlineData(false, new[] { 0, 1, 0, 1 }, new[] { 0, 0, 1, 1 }, 1)]
    [InlineData(true, new[] { 0, 0, 1, 1 }, new[] { 0, 1, 0, 1 }, 0)]
    public void PagesFollowThePageQueueAndOpenOnceEnoughRankingsArrive(bool serialLoad, int[] questionIDs, int[] rounds, int activeAtStart) {
        GameStateInterface state = GameState(serialLoad, AggregationMechanism.hyperswarm);
        Assert.Equal(questionIDs, state.pageQuestionIDs);
        Assert.Equal(rounds, state.pageRounds);
        Assert.Equal(activeAtStart, state.activePageID);

        state.AddResponse(Ranking("Ann", "a", "b", "c", "d"));
        Assert.Equal(activeAtStart, state.activePageID);
        // IndexOf(1) finds the first round-two page, index 2 or 1 depending on the order. In both
        // orders that page is question 0's second round, which is the page a question 0 ranking
        // counts toward.
        Assert.Equal(1, state.GetNumResponsesToPage(state.pageRounds.IndexOf(1)));

        // The second ranking reaches responsesPerRound, so page 2 is expected to become active in
        // both orders, and both rankings stay on question 0.
        state.AddResponse(Ranking("Bob", "a", "b", "c", "d"));
        Assert.Equal(2, state.activePageID);
        Assert.Equal(2, state.sessionSettings.questions[0].responses.Count);
    }

    [Fact]
    public void GroupRankingCombinesTheOtherPlayersRankings() {
        GameStateInterface state = GameState(false, AggregationMechanism.hyperswarm);
        // Page 2 is asked for on Ann's behalf, so only Bob's and Cid's rankings should be
        // combined.
        state.AddResponse(Ranking("Ann", "d", "c", "b", "a"));
        state.AddResponse(Ranking("Bob", "b", "a", "c", "d"));
        state.AddResponse(Ranking("Cid", "b", "c", "a", "d"));
        var ann = new User { id = "Ann" };

        // Bob has b,a,c,d and Cid has b,c,a,d. They agree on b first and d last, and the combined
        // result is expected to keep a ahead of c.
        Assert.Equal(L("b", "a", "c", "d"), state.GetPageRanking(2, ann));
        Assert.Equal(2, state.GetNumResponsesInAggregation(2));

        // With a hyperswarm of size one, only a single other ranking is used, so either Bob's or
        // Cid's order may come back.
        state.sessionSettings.hyperswarmSize = 1;
        Assert.Contains(string.Join(",", state.GetPageRanking(2, ann)), new[] { "b,a,c,d", "b,c,a,d" });
        Assert.Equal(1, state.GetNumResponsesInAggregation(2));

        // Bootstrapping is checked only at the ends, b first and d last, where both rankings
        // agree; the middle is left unchecked.
        state.sessionSettings.aggregationMechanism = AggregationMechanism.bootstrapping;
        List<string> pooled = state.GetPageRanking(2, ann);
        Assert.Equal("b", pooled.First());
        Assert.Equal("d", pooled.Last());
        Assert.Equal(2, state.GetNumResponsesInAggregation(2));
    }

    static void StepFor(float seconds) {
        // Steps frames for the given wall-clock time, sleeping 10 ms between steps. The number of
        // frames stepped therefore depends on machine speed.
        for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(10)) Frames.Step();
    }

    [Fact]
    public void TimerCountsDownOnlyWhileRunningAndFinishesOnce() {
        Frames.Clear();
        TimerController timer = new GameObject("Timer").AddComponent<TimerController>();
        timer.timerText = timer.gameObject.AddComponent<TMP_Text>();
        // A 0.1 s timer against 0.2 s of stepping leaves room for it to run out if it counts at
        // all.
        timer.Init(0.1f, false);
        // A stopped timer must not run out.
        timer.Stop();
        StepFor(0.2f);
        Assert.False(timer.IsFinished());

        // Initialised with true, it stays unfinished over the same span, so it is expected to wait
        // for Pause(false) before counting.
        timer.Init(0.1f, true);
        StepFor(0.2f);
        Assert.False(timer.IsFinished());

        timer.Pause(false);
        StepFor(0.2f);
        Assert.True(timer.IsFinished());
        // IsFinished reports the finish only once: a second call straight after returns false.
        Assert.False(timer.IsFinished());
        Assert.Equal("0:00", timer.timerText.text);
    }

    /// <summary>
    /// Inactive texts are included, so the counts below also show that no old rows stay under
    /// questionParent from an earlier call.
    /// </summary>
    static string[] Questions(FollowUpScreenController followUp) =>
        followUp.questionParent.GetComponentsInChildren<TMP_Text>(true).Select(t => t.text).ToArray();

    [Fact]
    public void FollowUpAsksAboutTheEndsOrEveryItem() {
        FollowUpScreenController followUp = PlayerScene<FollowUpScreenController>();
        // For leastToMost the top tile is the least, so the single question asks about least.
        followUp.EnableTopQuestion("a", RankingType.leastToMost);
        Assert.Equal(new[] { "How confident are you that a is the least?" }, Questions(followUp));

        // Asking again replaces the earlier row. With mostToLeast the first item is asked about as
        // most and the second as least.
        followUp.EnableTopAndBotQuestion("a", "d", RankingType.mostToLeast);
        Assert.Equal(new[] { "How confident are you that a is the most?", "How confident are you that d is the least?" }, Questions(followUp));

        followUp.EnableScaledRanking(L("a", "b", "c"));
        Assert.Equal(3, Questions(followUp).Length);
        // Child 1 is the second item's row. The other sliders keep the default 0.5, and
        // GetResponses returns the values in item order.
        followUp.questionParent.GetChild(1).GetComponentInChildren<Slider>(true).value = 0.8f;
        Assert.Equal(new[] { 0.5f, 0.8f, 0.5f }, followUp.GetResponses());
    }

    /// <summary>
    /// Each row gives an item count and the flip list expected for it. The starting list is always
    /// 7, so the eleven-item row expects that list left as it is.
    /// </summary>
    [Theory]
    [InlineData(3, new[] { 2, 1 })]
    [InlineData(10, new[] { 25, 6, 1 })]
    [InlineData(11, new[] { 7 })]
    public void Job14_RecalculateFlipCountFollowsTheItemCount(int items, int[] flips) {
        var question = new Question { settings = new QuestionSettings {
            objects = Enumerable.Range(0, items).Select(i => i.ToString()).ToList(), flipsPerRound = new List<int> { 7 } } };
        question.RecalculateFlipCount();
        Assert.Equal(flips, question.settings.flipsPerRound);
    }

    [Fact]
    public void Job14_RandomizeOrderMovesNoItemFurtherAheadThanTheCap() {
        FlipChartController flipChart = new GameObject("FlipChart").AddComponent<FlipChartController>();
        List<string> order = L("a", "b", "c", "d", "e");
        // A cap of 1 allows no movement, so the order comes back unchanged.
        Assert.Equal(order, flipChart.RandomizeOrder(order, 1));
        for (int run = 0; run < 50; run++) {
            List<string> shuffled = flipChart.RandomizeOrder(order, 2);
            // Sorting each result must give the input back, so a shuffle only reorders and never
            // drops or repeats items. Fifty runs cover many random outcomes.
            Assert.Equal(order, shuffled.OrderBy(item => item));
            // With a cap of 2, no item may end up more than one place ahead of where it started.
            Assert.All(shuffled, item => Assert.True(shuffled.IndexOf(item) >= order.IndexOf(item) - 1));
        }
        // The input list must not be changed in place.
        Assert.Equal(L("a", "b", "c", "d", "e"), order);
    }

    [Fact]
    public void Job14_CalculateFlipsCountsForwardMovesOnly() {
        ListController list = new GameObject("List").AddComponent<ListController>();
        // C jumps A and B, two flips; A and B each moving back one place are not counted.
        Assert.Equal(2, list.CalculateFlips(L("A", "B", "C"), L("C", "A", "B")));
        // B sits one place further ahead in the shorter list, yet the expected count is 0.
        Assert.Equal(0, list.CalculateFlips(L("A", "B"), L("B")));
    }

    [Fact]
    public void Job14_MoveHistoryLogsChangesAndKeepsTheStart() {
        var log = new MoveHistoryLog(L("A", "B"));
        // An order equal to the last one is not logged, so there is still nothing to undo.
        log.MaybeAddMove(L("A", "B"));
        Assert.False(log.CanUndo());
        log.MaybeAddMove(L("B", "A"));
        Assert.True(log.CanUndo());
        // Undo steps back to the starting order. A second Undo at the start returns that order
        // again, and the history keeps only that first entry.
        Assert.Equal(L("A", "B"), log.Undo());
        Assert.Equal(L("A", "B"), log.Undo());
        Assert.Single(log.GetMoveHistory());
    }
}
