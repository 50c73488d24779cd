using Firebase.Database;
using UnityEngine;

/// <summary>
/// Stores question sets and the players' responses in the database, each under a new key.
/// </summary>
public class DatabaseAccessor : MonoBehaviour {
    DatabaseReference root;

    public void Init() {
        root = FirebaseDatabase.DefaultInstance.RootReference;
    }

    public void UploadQuestionSet(SessionSettings questionSet) {
        Store("questionSets", questionSet);
    }

    public void AddQuestionResponse(QuestionResponse response) {
        Store("rankings", response);
    }

    public void AddConfidenceResponse(ConfidenceResponse response) {
        Store("confidence", response);
    }

    void Store(string table, object value) {
        root.Child(table).Push().SetRawJsonValueAsync(JsonUtility.ToJson(value));
    }
}
