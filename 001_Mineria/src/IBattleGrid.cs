/*
 * Reads and sets an IGridSize layout and computes Point lists of unit divisions, either directly
 * or asynchronously.
 */
using System;
using System.Collections.Generic;
using Mineria.Data;

public interface IBattleGrid {
    IGridSize CurrentLayout();

    void ApplyInformationLayout(IGridSize layout);
    List<Point> CalculateClosestSingleUnitDivisions(int width, int height, int unitSize, int maxUnitsOnGrid, int margin, int gapSize);

    /// <summary>
    /// Pass the returned IAsyncResult to EndCalculateClosestSingleUnitDivisions to get the Point
    /// list.
    /// </summary>
    System.IAsyncResult BeginCalculateClosestSingleUnitDivisions(int width, int height, int unitSize, int maxUnitsOnGrid, int margin, int gapSize, object state);
    List<Point> EndCalculateClosestSingleUnitDivisions(IAsyncResult asyncResult);
}
