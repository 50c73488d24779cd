/*
 * Writes the instruction line above the flip chart for the tutorial, for first-round pages and for
 * group (polled) rounds, and shows or hides the whole panel. The polled text comes in two steps:
 * SetPolledInstructions1 stores the available flips and the flips the group made, which
 * SetPolledInstructions2 later reads. The first must therefore be called before the second for the
 * counts to be current.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class InstructionController : MonoBehaviour 
{ 
    public TMP_Text topInstructionText;
    public ButtonController buttonController; 
    public RectTransform flipChartScrollView; 

    /// <summary>
    /// Set by SetPolledInstructions1 and read only by SetPolledInstructions2.
    /// </summary>
    int numFlipsAvailable, numFlipsMadeToUserRanking;


    public void Init()
    {
    }

    public void SetOverviewInstructions()
    {
        string text = "When using FlipChart your job is to create the best <b>ranking</b> you can by <b>dragging tiles</b> up and down. Click 'Show Animation' to see an example.";  
        topInstructionText.text = text;
    }

    public void SetOverviewInstructions2()
    {
        string text = "There's a catch: you're only allowed a <b>limited number of 'flips'</b> (green 'up' arrows) each round. This means you must choose your flips carefully.";  
        topInstructionText.text = text;
    }

    /// <summary>
    /// Only the round and response count are shown now; the two flip counts are kept for the next
    /// step.
    /// </summary>
    public void SetPolledInstructions1(int round, int responsesToLastRound, List<string> items, int numFlips, int flipsMadeToUserRanking)
    {
        numFlipsAvailable = numFlips;
        numFlipsMadeToUserRanking = flipsMadeToUserRanking;
        
        string text = string.Format("In <b>Round {0}</b> you created the above ranking. \n We combined <b>{1}</b> other users' rankings to create a Group Ranking.", round, responsesToLastRound); 
        topInstructionText.text = text; 
    }

    /// <summary>
    /// Builds the second polled message from the counts stored in step one.
    /// </summary>
    public void SetPolledInstructions2()
    {
        // Only counts above 1 get the plural: 1 gives "1 flip", 3 gives "3 flips".
        string availableFlipString = numFlipsAvailable.ToString() + " " + (numFlipsAvailable > 1 ? "flips" : "flip"); 
        string madeFlipString = numFlipsMadeToUserRanking.ToString() + " " + (numFlipsMadeToUserRanking > 1 ? "flips" : "flip");

        string instructionString = "The group made <b>" + madeFlipString + "</b> to your ranking last round."; 
        instructionString += "\nUsing no more than <b>" + availableFlipString + "</b>, optimize the order of this ranking.";

        topInstructionText.text = instructionString; 
    }

    public void SetDefaultInstructions(int numFlips)
    {
        string text = string.Format("Using no more than <b>{0} flips</b>, optimize the order of this list.", numFlips); 
        topInstructionText.text = text; 
    }

    /// <summary>
    /// Activates or deactivates this whole object, not only the text.
    /// </summary>
    public void ToggleInstructions(bool show)
    {
        this.gameObject.SetActive(show); 
    }


}
