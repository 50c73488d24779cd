// The four programs' scenes, built in code as the scene files would build them: objects, serialized
// references, inspector values and button wiring. No game rule lives here.
using System;
using System.Collections.Generic;
using System.IO;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public static class Scenes {
    public static NewNetworkManager Server(int port, string sessionFile) {
        NewNetworkManager network = Network("localhost", port, GameStatePrefab(Session(sessionFile)));
        network.gameStatePrefab = network.spawnPrefabs[0];
        network.database = Database();
        return network;
    }

    public static void Player(string address, int port) {
        Make("Audio Source").AddComponent<AudioSource>();
        NewNetworkManager network = Network(address, port, GameStatePrefab(null));
        network.playerPrefab = Frames.AsPrefab(new GameObject("Player"));
        network.playerPrefab.AddComponent<Player>();
        GameObject arrow = Frames.AsPrefab(new GameObject("Arrow"));
        arrow.AddComponent<Image>();
        Resources.Add("Arrow", arrow);

        TitleController title = Add<TitleController>("Title");
        title.gameObject.AddComponent<Animator>();
        title.network = network;
        InputField username = Add<InputField>("Username", title.transform);
        username.onValueChanged.AddListener(title.OnUpdateUsername);
        MakeButton("Submit Username", title.transform, title.OnSubmitUsername);
        title.usernameQuestion = Text("Username Question", title.transform, "What is your name?");

        FlipChartController flipChart = Add<FlipChartController>("FlipChart");
        title.flipChart = flipChart;
        Transform chart = flipChart.transform;
        chart.gameObject.AddComponent<Animator>();
        ButtonController buttons = chart.gameObject.AddComponent<ButtonController>();
        flipChart.buttonController = buttons;
        flipChart.exampleQuestion = new QuestionSettings {
            text = "Example: rank these animals from largest to smallest",
            objects = new List<string> { "Horse", "Dog", "Mouse", "Elephant" },
            flipsPerRound = new List<int> { 4, 2 },
        };

        RoundCounterController round = Add<RoundCounterController>("Round Counter", chart);
        round.frontText = Text("Round", round.transform);
        round.backText = Text("Previous Round", round.transform, active: false);

        InstructionController instructions = Add<InstructionController>("Instructions", chart);
        instructions.topInstructionText = Text("Instruction Text", instructions.transform);
        MakeButton("Show Animation", instructions.transform, flipChart.ShowExampleReorder);
        buttons.beginButton = MakeButton("Begin", instructions.transform, () => flipChart.LoadQuestion(0), false);
        MakeButton("Show Group Ranking", instructions.transform, flipChart.ShowGroupRanking);
        buttons.getStartedButton = MakeButton("Get Started", instructions.transform, flipChart.GetStartedOnNewRound);

        flipChart.questionFrontText = Text("Question", chart);
        flipChart.questionBackText = Text("Question Back", chart, active: false);
        flipChart.timer = Add<TimerController>("Timer", Make("Timer Panel", chart).transform);
        flipChart.timer.timerText = flipChart.timer.gameObject.AddComponent<TMP_Text>();
        flipChart.arrowCounter = Add<CounterController>("Flips", chart);
        flipChart.arrowCounter.counterText = flipChart.arrowCounter.gameObject.AddComponent<TMP_Text>();

        ListController list = Add<ListController>("FlipChart Scroll View", chart);
        list.gameObject.AddComponent<ScrollRect>();
        ReorderableList reorderable = list.gameObject.AddComponent<ReorderableList>();
        reorderable.IsDraggable = false;
        reorderable.OnElementDropped.AddListener(list.UpdateLabelsNextFrame);
        list.counter = flipChart.arrowCounter;
        list.enforceFlipLimit = true;
        list.listElementPrefab = Tile();
        flipChart.listController = list;
        flipChart.scrollViewTransform = list.transform;
        buttons.controlButtons = new List<Button> { MakeButton("Submit Ranking", chart, flipChart.SubmitRanking) };
        list.undoButton = MakeButton("Undo", chart, list.Undo, false);

        flipChart.waitScreen = Add<WaitScreenController>("Wait Screen", chart);
        flipChart.waitScreen.waitText = Text("Wait Text", flipChart.waitScreen.transform);
        flipChart.progressBar = Add<ProgressBarController>("Progress Bar", chart);
        flipChart.progressBar.progressText = Text("Progress", flipChart.progressBar.transform);
        flipChart.groupCursor = Add<GroupCursorController>("Group Cursor", chart);
        flipChart.groupCursor.cursorPointer = Pointer("Cursor", flipChart.groupCursor.transform);
        flipChart.groupCursor.gantryPointer = Pointer("Gantry", flipChart.groupCursor.transform);
        flipChart.disableUIScreen = Make("Disable UI Screen", chart);
        flipChart.glassPane = Add<GlassPaneController>("Glass Pane", chart);
        flipChart.newRoundScreen = Add<NewRoundScreenController>("New Round Screen", chart);

        FollowUpScreenController followUp = Add<FollowUpScreenController>("Follow Up Screen", chart);
        followUp.gameObject.SetActive(false);
        followUp.questionParent = Make("Follow Up Questions", followUp.transform).transform;
        followUp.questionPrefab = Frames.AsPrefab(new GameObject("Follow Up Row"));
        Text("Follow Up Question", followUp.questionPrefab.transform);
        Add<Slider>("Confidence", followUp.questionPrefab.transform).value = 0.5f;
        MakeButton("Submit Confidence", followUp.transform, flipChart.SubmitConfidencePage);
        flipChart.followUpScreen = followUp;

        flipChart.endPanel = Make("End Panel", active: false);
        Text("Thanks", flipChart.endPanel.transform, "Thank you for playing!");
    }

    public static void Moderator(string address, int port) {
        ModeratorController moderator = Add<ModeratorController>("Moderator");
        moderator.network = Network(address, port, GameStatePrefab(null));
        moderator.subheader = Text("Subheader", moderator.transform, "Moderator Interface");
        moderator.listContentParent = Make("Question List", moderator.transform).transform;
        moderator.questionDetailViewPrefab = Frames.AsPrefab(new GameObject("Question Detail View"));
        moderator.questionDetailViewPrefab.AddComponent<QuestionDetailViewController>().detailText =
            Text("Page Details", moderator.questionDetailViewPrefab.transform);
    }

    public static void Upload(string sessionFile) {
        QuestionUploader uploader = Add<QuestionUploader>("Question Uploader");
        uploader.database = Database();
        uploader.questionSet = Session(sessionFile);
    }

    static SessionSettings Session(string file) => JsonUtility.FromJson<SessionSettings>(File.ReadAllText(file));

    static DatabaseAccessor Database() {
        DatabaseAccessor database = Add<DatabaseAccessor>("Database");
        database.gameObject.SetActive(false);
        return database;
    }

    static NewNetworkManager Network(string address, int port, GameObject gameStatePrefab) {
        NewNetworkManager network = Add<NewNetworkManager>("Network Manager");
        network.networkAddress = address;
        network.port = port;
        network.spawnPrefabs.Add(gameStatePrefab);
        return network;
    }

    static GameObject GameStatePrefab(SessionSettings settings) {
        GameObject prefab = Frames.AsPrefab(new GameObject("GameStateInterface"));
        prefab.AddComponent<GameStateInterface>().sessionSettings = settings;
        return prefab;
    }

    /// <summary>The tile prefab: labels, arrow parent, background and flip animations.</summary>
    static ListElement Tile() {
        ListElement tile = Frames.AsPrefab(new GameObject("ListElement")).AddComponent<ListElement>();
        tile.gameObject.AddComponent<Image>();
        tile.flipAnimations = tile.gameObject.AddComponent<Animation>();
        tile.frontLabel = Text("Tile", tile.transform);
        tile.backLabel = Text("Tile Back", tile.transform, active: false);
        tile.effectLabel = Text("Points", tile.transform);
        tile.arrowParent = (RectTransform)Make("Arrows", tile.transform).transform;
        tile.upArrowColor = new Color(0, 1, 0);
        tile.downArrowColor = new Color(1, 0, 0);
        return tile;
    }

    static GameObject Pointer(string name, Transform parent) {
        GameObject pointer = Make(name, parent, false);
        pointer.AddComponent<Image>();
        return pointer;
    }

    static GameObject Make(string name, Transform parent = null, bool active = true) {
        var obj = new GameObject(name);
        obj.transform.SetParent(parent);
        obj.SetActive(active);
        return obj;
    }

    static T Add<T>(string name, Transform parent = null) where T : Component => Make(name, parent).AddComponent<T>();

    static TMP_Text Text(string name, Transform parent, string text = "", bool active = true) {
        TMP_Text label = Make(name, parent, active).AddComponent<TMP_Text>();
        label.text = text;
        return label;
    }

    static Button MakeButton(string name, Transform parent, Action onClick, bool interactable = true) {
        Button button = Add<Button>(name, parent);
        button.onClick.AddListener(onClick);
        button.interactable = interactable;
        return button;
    }
}
