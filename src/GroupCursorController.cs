using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public enum CursorMode { cursor, gantry }

/// <summary>
/// Drags tiles on the player's behalf, one step at a time, each step relabelled by the list as a
/// drop would be; the button becomes interactable after the last step.
/// </summary>
public class GroupCursorController : MonoBehaviour {
    public GameObject cursorPointer;
    public GameObject gantryPointer;
    public float secondsPerStep = 0.4f;

    public void SetMode(CursorMode mode) {
        cursorPointer.SetActive(mode == CursorMode.cursor);
        gantryPointer.SetActive(mode == CursorMode.gantry);
    }

    /// <summary>
    /// Drags the last item of the order to the top, one place a step.
    /// </summary>
    public void DemonstrateReorder(List<ListElement> elements, List<string> order, Button button, Animator animator) {
        ListElement last = elements.Find(e => e.name == order[order.Count - 1]);
        StartCoroutine(MoveStepByStep(Enumerable.Range(0, order.Count - 1).Reverse().Select(position => (last, position)), button));
    }

    /// <summary>
    /// Moves the tiles from order from into order to, one tile a step, from the top down.
    /// </summary>
    public void ReorderList(List<ListElement> elements, List<string> from, List<string> to, Button button, Animator animator) {
        StartCoroutine(MoveStepByStep(to.Select((item, position) => (elements.Find(e => e.name == item), position)), button));
    }

    IEnumerator MoveStepByStep(IEnumerable<(ListElement element, int position)> steps, Button button) {
        foreach ((ListElement element, int position) in steps) {
            yield return new WaitForSeconds(secondsPerStep);
            element.transform.SetSiblingIndex(position);
            element.GetComponentInParent<ListController>().UpdateLabelsNextFrame(element);
        }
        button.interactable = true;
    }
}
