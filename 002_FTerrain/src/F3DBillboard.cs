using UnityEngine;

public class F3DBillboard : MonoBehaviour {

    public FUIScoreBillboardLine[] scoreLines;

    public F3DBillboard(){}

    public void ClearList()
    {
        for (int i = 0; i < scoreLines.Length; i++)
        {
            scoreLines[i].EmptyLine();
        }
    }

    public void SetLine(int rank, string plName, string plScore)
    {
        if (rank < scoreLines.Length && rank>=0)
        {
            // Rank is the zero-based row index; the shown text is one-based, so row 0 reads "1".
            scoreLines[rank].UpdateLIne(plName, "" + (rank + 1), plScore);
        }
    }
}
