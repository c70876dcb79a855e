using UnityEngine;

/// <summary>
/// Where a paperdoll item sits: which sheet, and its index on that sheet.
/// </summary>
public class PaperdollItemIndex
{
    private int pDsheetNumber;		//what sheet does this item belong on
    private int pDsheetIndex;		//what is it's index on that sheet


    public PaperdollItemIndex(int sheetNum, int sheetInd)
    {
        pDsheetNumber = sheetNum;
        pDsheetIndex = sheetInd;
    }

    public int sheetNumber
    {
        get { return pDsheetNumber; }
    }
    public int sheetIndex
    {
        get { return pDsheetIndex; }
    }
}
