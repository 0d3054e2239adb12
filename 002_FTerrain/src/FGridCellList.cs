/*
 * Maps a fixed-size range of grid indices onto a compact array of FGridCell references:
 * cellIndices holds, for each index, a slot number into cells or -1 for empty. The indexer reads
 * through that table. Assigning a cell stores it in a freed slot, or grows cells by one element
 * when none is free, and assigning null frees the index's slot. Resize changes only the index
 * table. Enumeration yields every index in order, with null for empty ones. Both arrays are
 * serialized fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class FGridCellList : IEnumerable<FGridCell>
{
    /// <summary>
    /// -1 marks an empty index; any other value is a position in cells.
    /// </summary>
    [SerializeField] private int[] cellIndices;
    [SerializeField] private FGridCell[] cells;

    public FGridCellList(int cellCount)
    {
        cellIndices = new int[cellCount];
        for (int i = 0; i < cellCount; i++)
        {
            cellIndices[i] = -1;
        }
        cells = new FGridCell[0];
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public FGridCell this[int index]
    {
        get
        {
            var cellId = cellIndices[index];
            if (cellId >= 0)
            {
                return cells[cellId];
            }
            return null;
        }
        set
        {
            var cellId = cellIndices[index];
            if (cellId >= 0)
            {
                cells[cellId] = value;
                // Clearing leaves the slot in cells as null, so a later assignment to any index
                // can reuse it.
                if (value == null)
                {
                    cellIndices[index] = -1;
                }
            }
            else if (value != null)
            {
                // Reuses the first freed slot; cells grows by one element only when no slot is
                // free.
                cellId = Array.IndexOf<FGridCell>(cells, null);
                if (cellId < 0)
                {
                    // Need to allocate a new cell slot
                    cellId = cells.Length;
                    Array.Resize<FGridCell>(ref cells, cellId + 1);
                }
                cells[cellId] = value;
                cellIndices[index] = cellId;
            }
        }
    }

    /// <summary>
    /// Creates the list when the reference is null, otherwise resizes it in place.
    /// </summary>
    public static void Resize(ref FGridCellList self, int newLength)
    {
        if (self == null)
        {
            self = new FGridCellList(newLength);
            return;
        }
        self.Resize(newLength);
    }

    public void Resize(int newLength)
    {
        int oldLength = Length;
        // Shrinking drops the trailing indices; cells keeps its length either way.
        Array.Resize<int>(ref cellIndices, newLength);
        if (newLength > oldLength)
        {
            for (int i = oldLength; i < newLength; i++)
            {
                cellIndices[i] = -1;
            }
        }
    }

    public IEnumerator<FGridCell> GetEnumerator()
    {
        for (int i = 0; i < cellIndices.Length; i++)
        {
            yield return this[i];
        }
    }

    public GameObject[] ToArray()
    {
        GameObject[] result = new GameObject[cellIndices.Length];
        for (int i = 0; i < cellIndices.Length; i++)
        {
            result[i] = (GameObject)this[i];
        }
        return result;
    }

    public int Length
    {
        // 0 when the index table has not been created.
        get { return cellIndices != null ? cellIndices.Length : 0; }
    }
}
