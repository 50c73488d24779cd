/*
 * Undo stack of list orders. moveHistory holds the orders that can be returned to, while
 * uneditedMoveHistory keeps every added order plus an "undo" marker for each Undo call, recording
 * the full sequence of actions. The start configuration is the bottom entry and is never popped.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class MoveHistoryLog {
    List<List<string>> moveHistory;
    List<List<string>> uneditedMoveHistory;

    public MoveHistoryLog(List<string> startConfiguration) {
        moveHistory = new List<List<string>>();
        uneditedMoveHistory = new List<List<string>>();
        AddMove(startConfiguration);
    }

    public void MaybeAddMove(List<string> newConfiguration) {
        // Compares element by element, so frames that repeat the last order add nothing.
        if (!newConfiguration.SequenceEqual(moveHistory[moveHistory.Count - 1])) {
            AddMove(newConfiguration);
        }
    }

    public void AddMove(List<string> newConfiguration) {
        moveHistory.Add(newConfiguration);
        uneditedMoveHistory.Add(newConfiguration);
    }

    public List<string> GetCurrentMove() {
        return moveHistory[moveHistory.Count - 1];
    }

    public List<List<string>> GetMoveHistory() {
        return moveHistory;
    }

    public bool CanUndo() {
        return moveHistory.Count > 1;
    }

    public List<string> Undo() {
        uneditedMoveHistory.Add(new List<string>() {"undo" });
        // The guard keeps the start entry, so Undo with only that left returns it again.
        if (moveHistory.Count > 1) {
            moveHistory.RemoveAt(moveHistory.Count - 1);
        }

        return moveHistory[moveHistory.Count - 1];
    }
}
