/*
 * Activates and initialises the database object at Start, then uploads questionSet whenever
 * uploadNextFrame becomes true, clearing the flag first so each request sends once.
 */
using UnityEngine;

public class QuestionUploader : MonoBehaviour {
    public DatabaseAccessor database;
    public SessionSettings questionSet;
    public bool uploadNextFrame;

    private void Start() {
        EnableDatabase();
    }

    void EnableDatabase() {
        database.gameObject.SetActive(true);
        database.Init();
    }

    void Update() {
        if (uploadNextFrame) {
            uploadNextFrame = false;
            database.UploadQuestionSet(questionSet);
        }
    }
}
