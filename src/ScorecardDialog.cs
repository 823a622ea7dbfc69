/*
 * Scorecard dialog built with UI Toolkit. OnEnable caches named elements, loads a row template,
 * hides the root and wires the done button to hide it. DrawBoard reads course pars and player
 * scores from GlobalState, fills the par row with front-nine, back-nine and overall totals, and
 * rebuilds one row per player. Show, Hide and Toggle only switch the root's display style, so
 * DrawBoard must be called to refresh what the dialog shows.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class ScorecardDialog : MonoBehaviour
{
    private VisualElement root;
    private VisualElement scorecardPars;
    private VisualElement scorecardBody;
    private Button doneButton;

    private VisualTreeAsset scorecardRowTemplate;

    private void OnEnable()
    {
        root = GetComponent<UIDocument>().rootVisualElement;
        scorecardPars = root.Q<VisualElement>("scorecardPars");
        scorecardBody = root.Q<VisualElement>("scorecardBody");
        doneButton = root.Q<Button>("doneButton");
        doneButton.clicked += HideDialog;

        // Loaded on each enable and instantiated once per player row in DrawBoard.
        scorecardRowTemplate = Resources.Load<VisualTreeAsset>("UI/ScorecardRow");

        // The dialog starts hidden until ShowDialog or ToggleDialog is called.
        HideDialog();
    }

    private void OnDisable()
    {

    }

    public void HideDialog()
    {
        root.style.display = DisplayStyle.None;
    }

    public void ShowDialog()
    {
        root.style.display = DisplayStyle.Flex;
    }

    public void ToggleDialog()
    {
        // Reads the inline style that Hide and Show set; because OnEnable sets None, the first
        // toggle shows the dialog.
        if(root.style.display == DisplayStyle.None)
        {
            ShowDialog();
        }
        else
        {
            HideDialog();
        }
    }

    public void DrawBoard()
    {
        // Pars
        int totalOut = 0;
        int totalIn = 0;
        int total = 0;
        for (int i=0;i<GlobalState.courseData.holes.Count;i++)
        {
            OGSCourseDataHole holeData = GlobalState.courseData.holes[i];
            // Par labels are found by one-based hole number (par1, par2, ...); a hole with no
            // matching label is still added to the totals.
            Label colPar = scorecardPars.Q<Label>(string.Format("par{0}", i + 1));
            if (colPar != null)
            {
               colPar.text = string.Format("{0}", holeData.par);
            }

            // Indices 0 to 8 count as the front nine ("out"), the rest as the back nine ("in");
            // for example, 18 holes of par 4 give out 36, in 36 and total 72.
            if (i < 9)
            {
                totalOut += holeData.par;
            }
            else
            {
                totalIn += holeData.par;
            }
            total += holeData.par;
        }
        Label parIn = scorecardPars.Q<Label>("parIn");
        if (parIn != null)
        {
            parIn.text = string.Format("{0}", totalIn);
        }
        Label parOut = scorecardPars.Q<Label>("parOut");
        if (parOut != null)
        {
            parOut.text = string.Format("{0}", totalOut);
        }
        Label parTotal = scorecardPars.Q<Label>("parTotal");
        if (parTotal != null)
        {
            parTotal.text = string.Format("{0}", total);
        }


        // Clearing first stops rows from piling up when DrawBoard runs more than once.
        scorecardBody.Clear();
        foreach (Player p in GlobalState.playerList)
        {
            VisualElement playerRow = scorecardRowTemplate.Instantiate().Q<VisualElement>();
            scorecardBody.Add(playerRow);


            Label colLabel = playerRow.Q<Label>("colLabel");
            colLabel.text = p.name;

            int scoreOut = 0;
            int scoreIn = 0;
            for(int i = 0; i < GlobalState.courseData.holes.Count; i++)
            {
                // Each player's scorecard and holesFinished need at least one entry per course
                // hole; unfinished holes still add their score to the sums.
                int score = p.scorecard[i];
                int holeFinished = p.holesFinished[i];
                if (i < 9)
                {
                    scoreOut += score;
                }
                else
                {
                    scoreIn += score;
                }

                // A cell shows a dash unless the hole is finished and scored above zero, so a
                // finished hole with 0 strokes shows "-".
                string text = (holeFinished > 0 && score > 0) ? score.ToString() : "-";
                Label col = playerRow.Q<Label>(string.Format("col{0}", i+1));
                col.text = text;
            }
            Label colOut = playerRow.Q<Label>("colOut");
            if (colOut != null) colOut.text = string.Format("{0}", scoreOut);
            Label colIn = playerRow.Q<Label>("colIn");
            if (colIn != null) colIn.text = string.Format("{0}", scoreIn);
            Label colTotal = playerRow.Q<Label>("colTotal");
            if (colTotal != null) colTotal.text = string.Format("{0}", scoreOut + scoreIn);
        }
    }
}
