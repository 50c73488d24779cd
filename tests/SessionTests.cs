/*
 * Runs the built program as separate processes and checks a full two-player session end to end,
 * through the text screens and the database file the processes share. Running wraps one process:
 * commands go to its standard input, and its output lines queue up. A screen is read by typing
 * show and collecting lines until an empty one or a 30-second timeout. The Session fixture plays
 * the whole game once in a fixed order and keeps named screens, and SessionTests only read those
 * screens and the stored tables. One serialLoad test runs its own server and players apart from
 * the fixture.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;
using Xunit;

/// <summary>A program of the built start in its own process, fed typed commands.</summary>
public sealed class Running : IDisposable {
    readonly Process process;
    /// <summary>
    /// The output handler adds lines on its own thread while ReadLine waits on the test thread;
    /// BlockingCollection passes them between the two.
    /// </summary>
    readonly BlockingCollection<string> output = new BlockingCollection<string>();

    public Running(string arguments, string database) {
        var start = new ProcessStartInfo("dotnet", "example.dll " + arguments) {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
        };
        // Every process of one session gets the same database file, so what the server writes is
        // what the upload and the tests read.
        start.Environment["FIREBASE_DATABASE_FILE"] = database;
        process = Process.Start(start);
        process.OutputDataReceived += (sender, e) => { if (e.Data != null) output.Add(e.Data); };
        // Standard error is read and thrown away, so a full error pipe does not stall the process.
        process.ErrorDataReceived += (sender, e) => { };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
    }

    public void Type(params string[] commands) => Array.ForEach(commands, process.StandardInput.WriteLine);

    /// <summary>
    /// Waits up to 30 seconds for the next line. On timeout it returns an empty string, the same
    /// value Show takes as the end of a screen.
    /// </summary>
    public string ReadLine() => output.TryTake(out string line, 30000) ? line : "";

    public string Show() {
        Type("show");
        var lines = new List<string>();
        // A screen ends at the first empty line. If the program prints none, every Show takes the
        // full 30-second wait.
        for (string line; (line = ReadLine()) != "";) lines.Add(line);
        return string.Join("\n", lines) + "\n";
    }

    /// <summary>The screen once it holds the text, or the last one after 20 seconds.</summary>
    public string WaitFor(string text) {
        string screen = Show();
        // Retries up to 80 times, 250 ms apart: about 20 seconds plus the time the Show calls
        // take. The last screen is returned even if the text never appears, so the asserts report
        // what was seen.
        for (int i = 0; i < 80 && !screen.Contains(text); i++) {
            Thread.Sleep(250);
            screen = Show();
        }
        return screen;
    }

    public void Exit() {
        // Closing standard input ends the command stream, and the wait gives the program up to 30
        // seconds to finish before the caller goes on.
        process.StandardInput.Close();
        process.WaitForExit(30000);
    }

    public void Dispose() => process.Kill();
}

/// <summary>
/// A whole session of src/session.json as people would play it: a server, a moderator, players Ann
/// and Bob, then an upload; the screens at the key points are kept for the tests.
/// </summary>
public sealed class Session : IDisposable {
    public readonly Dictionary<string, string> Screens = new Dictionary<string, string>();
    /// <summary>
    /// A new temp file for each fixture keeps test runs apart, and every program started here
    /// writes to it.
    /// </summary>
    public readonly string DatabaseFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
    readonly List<Running> programs = new List<Running>();

    public Session() {
        string port = PortArgument();
        // Reading one line waits for the server's first output before any client starts.
        Start("server --session session.json" + port).ReadLine();
        Running moderator = Start("moderator" + port), ann = Start("player" + port), bob = Start("player" + port);
        // Two users online means both players are connected before Ann starts.
        Screens["moderator"] = moderator.WaitFor("Users Online: 2");

        // An empty name is typed first to capture the screen with Submit Username disabled.
        ann.Type("type ");
        Screens["no name"] = ann.Show();
        ann.Type("type Ann");
        Screens["name"] = ann.Show();
        ann.Type("click Submit Username");
        Screens["welcome"] = ann.Show();
        ann.Type("click Show Animation");
        Screens["tutorial"] = ann.WaitFor("[Begin]\n");
        ann.Type("click Begin");
        Screens["begin"] = ann.WaitFor("Q1:");
        // This drag comes before Get Started, while the list is not yet draggable, so the screen
        // after it carries that message.
        ann.Type("drag Neptune 1", "click Get Started");
        Screens["get started"] = ann.Show();
        // Neptune moving from fourth to second jumps Jupiter and Mars, two flips, the full limit
        // for round one. The 0.2 s wait lets the drop settle before the screen is read.
        ann.Type("drag Neptune 1", "wait 0.2");
        Screens["over the limit"] = ann.Show();
        ann.Type("click Undo");
        Screens["undo"] = ann.Show();
        // Jupiter to the top is one flip, and Jupiter, Earth, Mars, Neptune is the order the
        // database check expects.
        ann.Type("drag Jupiter 1", "wait 0.2", "click Submit Ranking");
        Screens["follow up"] = ann.Show();
        // Slider 1 is the top item's question and slider 2 the bottom item's. The database must
        // store exactly 0.9 and 0.2.
        ann.Type("slide 1 0.9", "slide 2 0.2", "click Submit Confidence");
        Screens["next page"] = ann.WaitFor("Q2:");
        Rank(ann, "drag Amazon 1");
        Screens["wait"] = ann.WaitFor("Waiting");

        // Bob joins only now, so Ann's wait screen counts his missing response, and his rankings
        // are what open round 2.
        Join(bob, "Bob");
        Rank(bob, "drag Mars 1");
        Screens["later round"] = ann.WaitFor("Round 2");
        ann.Type("click Show Group Ranking");
        // A trailing newline after [Get Started] means the button is enabled, since the disabled
        // form carries a suffix.
        Screens["group ranking"] = ann.WaitFor("[Get Started]\n");
        ann.Type("click Get Started");
        Screens["new round"] = ann.Show();
        // Bob is kept in step with Ann so each page gets its two responses and the server can open
        // the next one.
        bob.WaitFor("Q2:");
        Rank(bob);
        bob.WaitFor("Round 2");
        ann.Type("click Submit Ranking", "click Submit Confidence");
        ann.WaitFor("Q2:");
        // LastRound shows the group ranking for the page before ranking it, and this ends Ann's
        // game.
        LastRound(ann);
        Screens["end"] = ann.WaitFor("Thanks");
        LastRound(bob);
        bob.WaitFor("Q2:");
        LastRound(bob);
        bob.WaitFor("Thanks");
        // Waiting until page 4 shows two responses ensures all eight rankings reached the server
        // before the upload starts.
        Screens["moderator at the end"] = moderator.WaitFor("Page 4: Q2, Round 2, 2 responses");

        // The upload uses the same session file and database. Exit waits for it, so the
        // questionSets table is written before any test reads it.
        Running upload = Start("upload --session session.json");
        upload.Type("upload");
        upload.Exit();
    }

    /// <summary>The start's port option with a port that is free on this machine.</summary>
    public static string PortArgument() {
        // Port 0 asks the system for a free port, and the listener stops at once so the program
        // can bind that port itself.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        string port = " --port " + ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    Running Start(string arguments) {
        var program = new Running(arguments, DatabaseFile);
        programs.Add(program);
        return program;
    }

    public static void Join(Running player, string name) {
        // All three commands are typed at once, and only then does the helper wait for the
        // tutorial's Begin button to be enabled.
        player.Type("type " + name, "click Submit Username", "click Show Animation");
        player.WaitFor("[Begin]\n");
        player.Type("click Begin");
        player.WaitFor("Q1:");
    }

    public static void Rank(Running player, params string[] drags) {
        player.Type("click Get Started");
        // Each drag is followed by a 0.2 s wait so it takes effect before the next command.
        foreach (string drag in drags) player.Type(drag, "wait 0.2");
        // Submits, then accepts the follow-up sliders at their defaults.
        player.Type("click Submit Ranking", "click Submit Confidence");
    }

    static void LastRound(Running player) {
        player.Type("click Show Group Ranking");
        player.WaitFor("[Get Started]\n");
        Rank(player);
    }

    /// <summary>
    /// Reads the whole file on every call, so it sees what the programs wrote last; a missing table
    /// makes the call throw.
    /// </summary>
    public JsonObject Database(string table) => JsonNode.Parse(File.ReadAllText(DatabaseFile))[table].AsObject();

    public void Dispose() {
        // Kills every program still running, then removes the shared database file.
        programs.ForEach(program => program.Dispose());
        File.Delete(DatabaseFile);
    }
}

/// <summary>
/// All tests here share one Session built before the first test, so they only read its screens and
/// tables and never change them.
/// </summary>
public class SessionTests : IClassFixture<Session> {
    readonly Session session;
    public SessionTests(Session session) => this.session = session;

    string Screen(string key) => session.Screens[key];

    [Fact]
    public void Job01_JoinWelcomesThePlayerAndOpensTheTutorial() {
        Assert.Contains("[Submit Username] (disabled)", Screen("no name"));
        Assert.Contains("[Submit Username]\n", Screen("name"));
        Assert.Contains("Welcome, Ann.", Screen("welcome"));
        Assert.Contains("Click 'Show Animation'", Screen("welcome"));
        Assert.Contains("Tile: 4) Elephant", Screen("welcome"));
    }

    [Fact]
    public void Job02_TutorialDragsTheLastTileToTheTopThenEnablesBegin() {
        Assert.Contains("There's a catch", Screen("tutorial"));
        Assert.Contains("Tile: 1) Elephant", Screen("tutorial"));
        // The tutorial moves Elephant from fourth to first, jumping three tiles, which gives three
        // flips.
        Assert.Contains("Flips: 3 of 4 flips used", Screen("tutorial"));
    }

    [Fact]
    public void Job03_BeginLoadsTheFirstPage() {
        Assert.Contains("Question: Q1: Rank these planets", Screen("begin"));
        Assert.Contains("Round: Round 1", Screen("begin"));
        Assert.Contains("Progress: Question 1 of 4", Screen("begin"));
        Assert.Contains("Using no more than <b>2 flips</b>", Screen("begin"));
        Assert.Contains("Tile: 1) Earth\nTile: 2) Jupiter\nTile: 3) Mars\nTile: 4) Neptune", Screen("begin"));
    }

    [Fact]
    public void Job04_GetStartedAllowsDragsWithinTheFlipLimit() {
        Assert.Contains("The list isn't draggable", Screen("get started"));
        Assert.Contains("[Submit Ranking]\n", Screen("get started"));
        Assert.Contains("Timer: 1:", Screen("get started"));
        Assert.Contains("Tile: 1) Earth\nTile: 2) Neptune\nTile: 3) Jupiter", Screen("over the limit"));
        Assert.Contains("Flips: 2 of 2 flips used", Screen("over the limit"));
    }

    [Fact]
    public void Job05_UndoRestoresThePreviousOrder() {
        Assert.Contains("Tile: 2) Jupiter\nTile: 3) Mars\nTile: 4) Neptune", Screen("undo"));
        Assert.Contains("Flips: 0 of 2 flips used", Screen("undo"));
        Assert.Contains("[Undo] (disabled)", Screen("undo"));
    }

    [Fact]
    public void Job06_SubmittedRankingIsCountedAndTheNextPageFollows() {
        Assert.Contains("Question: Q2: Rank these rivers", Screen("next page"));
        // Stored rankings are keyed by record, so the check scans every value for Ann's entry.
        Assert.Contains(session.Database("rankings"), r => r.Value["user"]["username"].ToString() == "Ann"
            && r.Value["finalList"].ToJsonString() == "[\"Jupiter\",\"Earth\",\"Mars\",\"Neptune\"]");
    }

    [Fact]
    public void Job07_FollowUpAsksAboutTheTopAndBottomAndSendsTheSliders() {
        Assert.Contains("How confident are you that Jupiter is the most?", Screen("follow up"));
        Assert.Contains("How confident are you that Neptune is the least?", Screen("follow up"));
        Assert.Contains("Confidence = 0.5", Screen("follow up"));
        Assert.Contains(session.Database("confidence"), c => c.Value["responses"].ToJsonString() == "[0.9,0.2]");
    }

    [Fact]
    public void Job08_WaitScreenCountsTheMissingResponsesUntilTheServerOpensThePage() {
        // Two responses are needed per round, and only Ann's has arrived.
        Assert.Contains("Wait Text: Waiting for 1 more responses", Screen("wait"));
        Assert.Contains("Question: Q1: Rank these planets", Screen("later round"));
        Assert.DoesNotContain("Waiting", Screen("later round"));
    }

    /// <summary>With serialLoad, Bob's ranking opens the question's next round and the next question at once.</summary>
    [Fact]
    public void Job08_WaitScreenOpensTheFirstOfTwoPagesThatOpenAtOnce() {
        // A copy of the settings with serialLoad switched on goes to serial.json, and session.json
        // stays as the fixture uses it.
        JsonNode settings = JsonNode.Parse(File.ReadAllText("session.json"));
        settings["serialLoad"] = true;
        File.WriteAllText("serial.json", settings.ToJsonString());
        // Its own port and database keep this run apart from the shared session.
        string port = Session.PortArgument(), database = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
        using Running server = new Running("server --session serial.json" + port, database);
        server.ReadLine();
        using Running ann = new Running("player" + port, database), bob = new Running("player" + port, database);
        Session.Join(ann, "Ann");
        Session.Rank(ann);
        // Ann must reach the wait screen before Bob joins, so that Bob's ranking is what opens the
        // pages.
        ann.WaitFor("Waiting");
        Session.Join(bob, "Bob");
        Session.Rank(bob);
        string screen = ann.WaitFor("Round 2");
        // The database file is deleted before the asserts, so it is removed even when one of them
        // fails.
        File.Delete(database);
        Assert.Contains("Question: Q1: Rank these planets", screen);
        // Question 2 of 4 on Q1 Round 2 shows the serial order, where a question's second round
        // comes straight after its first.
        Assert.Contains("Progress: Question 2 of 4", screen);
    }

    [Fact]
    public void Job09_LaterRoundMovesTheOldRankingIntoTheGroupRanking() {
        Assert.Contains("We combined <b>1</b> other users' rankings", Screen("later round"));
        // Ann's round-one order, Jupiter then Earth, leads the list shown in the later round.
        Assert.Contains("Tile: 1) Jupiter\nTile: 2) Earth", Screen("later round"));
        Assert.Contains("The group made <b>2 flips</b> to your ranking", Screen("group ranking"));
        Assert.Contains("Tile: 1) Mars\nTile: 2) Earth\nTile: 3) Jupiter", Screen("group ranking"));
        // Round 2 allows one flip, and none is used yet.
        Assert.Contains("Flips: 0 of 1 flips used", Screen("new round"));
        Assert.Contains("[Submit Ranking]\n", Screen("new round"));
    }

    [Fact]
    public void Job10_EndScreenFollowsTheLastPage() {
        Assert.Contains("Thanks: Thank you for playing!", Screen("end"));
        Assert.DoesNotContain("\nQuestion:", Screen("end"));
    }

    [Fact]
    public void Job11_ServerRecordsEveryRankingAndConfidenceValue() {
        // Two players times four pages gives eight records of each kind.
        Assert.Equal(8, session.Database("rankings").Count);
        Assert.Equal(8, session.Database("confidence").Count);
    }

    [Fact]
    public void Job12_ModeratorShowsEachPageAndTheUsersOnline() {
        Assert.Contains("Users Online: 2", Screen("moderator"));
        Assert.Contains("Page 2: Q2, Round 1, 0 responses | Rank these rivers", Screen("moderator"));
        Assert.Contains("Page 3: Q1, Round 2, 2 responses", Screen("moderator at the end"));
    }

    [Fact]
    public void Job13_UploadStoresTheQuestionSet() {
        JsonNode set = session.Database("questionSets").Single().Value;
        // session.json holds two questions, so the stored set must have two.
        Assert.Equal(2, set["questions"].AsArray().Count);
    }
}
