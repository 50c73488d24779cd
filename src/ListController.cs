/*
 * Keeps a Unity UI list of ListElement children in step with a list of names and tracks how far
 * the user's reordering has drifted from the starting order. CreateListElements spawns one element
 * per name and seeds a MoveHistoryLog with that start order. A drop reported through
 * UpdateLabelsNextFrame sets a flag, and on the next Update the ranks are renumbered, flips are
 * counted against the original order and the new order is recorded in the history. With
 * enforceFlipLimit set, an order over counter.maxFlips is either pushed back by the excess or
 * undone whole, chosen by illegalMoveReverts. Undo restores sibling order from the history.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;

public class ListController : MonoBehaviour {
    List<ListElement> listElements;
    List<string> originalOrder;
    List<string> currentOrder;
    /// <summary>
    /// Set by the drop callbacks and consumed once in the next Update, so the relabelling runs from
    /// Update rather than inside the drop callback.
    /// </summary>
    bool updateNextFrame;
	public Button undoButton;
    public ListElement listElementPrefab;
    public bool illegalMoveReverts;
    public bool enforceFlipLimit;

    public CounterController counter;
    ListElement lastDroppedElement;
    public MoveHistoryLog moveHistory;

    public void Init(List<string> objects, bool showPoints) {
        ListElementSettings settings = new ListElementSettings(showPoints);
        DestroyAllChildren();
        CreateListElements(objects, settings);
    }

    void DestroyAllChildren() {
        ListElement[] elems = GetComponentsInChildren<ListElement>();
        foreach(ListElement elem in elems) {
            Destroy(elem.gameObject);
        }
    }

    void CreateListElements(List<string> itemNames, ListElementSettings settings) {
        listElements = new List<ListElement>();
        for(int i = 0; i < itemNames.Count; i++) {
            ListElement element = Instantiate(listElementPrefab, transform);
            element.Init(itemNames[i], i+1, settings);
            listElements.Add(element);
        }
        // Both fields start as the caller's own list; Update replaces currentOrder with a fresh
        // list each frame, so only originalOrder keeps pointing at the passed-in list.
        originalOrder = itemNames;
        currentOrder = itemNames;
        moveHistory = new MoveHistoryLog(originalOrder);
    }

    public void LoadNewList(List<string> currentItems, bool showPoints) {
        DestroyAllChildren();
        foreach(ListElement elem in listElements) {
            Destroy(elem.gameObject);
        }
        listElements.Clear();
        ListElementSettings settings = new ListElementSettings(showPoints);
        CreateListElements(currentItems, settings);
    }

    void MaybeUpdateLabels() {
        // The flag is cleared first, so each drop is handled in exactly one frame.
        if(updateNextFrame) {
            updateNextFrame = false;
            UpdateLabels();
            int currentFlips = UpdateFlipCount();
            // When false, an over-limit order is trimmed before it is logged; when true, the order
            // is logged first so that Undo can pop it again.
            if (!illegalMoveReverts) {
                MaybeRevertFlips(currentFlips);
                moveHistory.MaybeAddMove(currentOrder);
            }
            else {
                moveHistory.MaybeAddMove(currentOrder);
                if (IsIllegalState()) {
                    Undo();
                }
            }

            // Refreshed after every handled drop so the button matches whether the history has
            // more than the start entry.
            undoButton.interactable = moveHistory.CanUndo();
        }
    }

    public void MaybeRevertFlips(int numFlips) {
        if (enforceFlipLimit) {
            RevertFlips(numFlips);
        }
    }

    public void UpdateLabelsNextFrame(UnityEngine.UI.Extensions.ReorderableList.ReorderableListEventStruct s) {
        // The dropped element is remembered because RevertIllegalMove moves only that element
        // back.
        lastDroppedElement = s.DroppedObject.GetComponent<ListElement>();
        updateNextFrame = true;
    }

    public void UpdateLabelsNextFrame(ListElement droppedListElement) {
        lastDroppedElement = droppedListElement;
        updateNextFrame = true;
    }

    public void UpdateLabels() {
        int i = 1;
        // Ranks follow the hierarchy order returned here, so the top sibling gets rank 1.
        foreach (var item in GetComponentsInChildren<ListElement>())
        {
            item.UpdateRank(i, true);
            i++;
        }
    }

    void Update() {
        MaybeUpdateLabels();
        // Runs after MaybeUpdateLabels, so during that call currentOrder still holds the previous
        // frame's order until UpdateFlipCount refreshes it.
        currentOrder = GetComponentsInChildren<ListElement>()
            .ToList().Select(o => o.name)
            .ToList();
    }


    int CalculateCurrentFlips() {
        return CalculateFlips(originalOrder, currentOrder);
    }

    /// <summary>
    /// Sums, for each name, how many places it moved later from order1 to order2; moves earlier add
    /// nothing. Example: [A,B,C] to [C,A,B] gives A 0→1 (+1), B 1→2 (+1), C 2→0 (+0), total 2. A
    /// name missing from order2 gives index -1 and adds nothing.
    /// </summary>
    public int CalculateFlips(List<string> order1, List<string> order2) {
        int flipCounter = 0;
        for (int i = 0; i < order1.Count; i++) {
            int indexInCurrent = order2.FindIndex(o => o == order1[i]);
            if (indexInCurrent > i) {
                flipCounter += indexInCurrent - i;
            }
        }
        return flipCounter;
    }

    public int UpdateFlipCount() {
        currentOrder = GetCurrentOrder();
        int flips = CalculateCurrentFlips();
        counter.RedrawFlips(flips);
        return flips;
    }

    void RevertFlips(int numFlips) {
        // Example: maxFlips 4 and 6 current flips give an excess of 2; zero or less leaves the
        // order alone.
        int exceededFlips = numFlips - counter.maxFlips;
        if (exceededFlips > 0) {
            RevertIllegalMove(exceededFlips);
        }
    }

    public bool IsIllegalState() {
        if (!enforceFlipLimit) {
            return false;
        }

        currentOrder = GetCurrentOrder();
        int flips = CalculateCurrentFlips();
        bool isIllegal = flips > counter.maxFlips;
        return isIllegal;
    }


    void RevertIllegalMove(int exceededFlipsBy) {
        // The last logged order is the one before this drop, since it runs before MaybeAddMove
        // records the new order.
        int originalLocation = moveHistory.GetCurrentMove().FindIndex(o => o == lastDroppedElement.name);
        int currentLocation = currentOrder.FindIndex(o => o == lastDroppedElement.name);
        Debug.Log(string.Format("Original location: {0}, Current Location: {1}", originalLocation, currentLocation));
        // The element is stepped back toward where it came from by the excess: dropped from index
        // 1 to 5 with excess 2, it goes to 3.
        int newLocation = (currentLocation > originalLocation) 
            ? currentLocation - exceededFlipsBy 
            : currentLocation + exceededFlipsBy;
        lastDroppedElement.gameObject.transform.SetSiblingIndex(newLocation);
        UpdateLabels();
        UpdateFlipCount();
    }

    public void AnimateNewRound(float baseDelay, float delayPerElement, float delayToEnd, float speed) {
        int lastFlippedIndex = 0;
        string lastElementFlipped = "";
        foreach(ListElement ele in listElements) {
        }

        ScrollRect myScrollRect = GetComponentInParent<ScrollRect>();
        RectTransform rt = GetComponentInParent<RectTransform>();
        RectTransform childRt = GetComponent<RectTransform>();
        if (lastFlippedIndex > 0) {
            if (childRt.rect.height > rt.rect.height) {
                int lastOfScreen = listElements.FindIndex(o => o.name == lastElementFlipped);
                Debug.Log("todo: animate scrollbar");
            }
        }
    }

    /// <summary>
    /// Counts positions whose name differs from the original order; [A,B,C] against [B,A,C] gives
    /// 2. The current order must be no longer than the original, or the index into originalOrder
    /// goes out of range.
    /// </summary>
    public int CalculateNumToFlip() {
        currentOrder = GetCurrentOrder();
        int count = 0;
        for (int i = 0; i < currentOrder.Count; i++) {
            if (currentOrder[i] != originalOrder[i]) {
                count++;
            }
        }
        return count;
    }

    public void Undo() {
        // Returns the previous order, or the start order again when only that remains.
        List<string> newOrder = moveHistory.Undo();
        undoButton.interactable = moveHistory.CanUndo();
        // Placing each element at its index in turn rebuilds the whole order top to bottom; a name
        // with no matching element makes Find return null.
        for (int i = 0; i < newOrder.Count; i++) {
            listElements.Find(o => o.name == newOrder[i]).transform.SetSiblingIndex(i);
        }
        currentOrder = newOrder;
        UpdateLabels();
        UpdateFlipCount();
    }

    public List<string> GetCurrentOrder() {
        return GetComponentsInChildren<ListElement>()
            .ToList().Select(o => o.name)
            .ToList();
    }

    public List<ListElement> GetListElements() {
        return listElements;
    }
}
