/*
 * An IAsyncResult whose work BeginRead starts over a grid area, Step advances and EndRead ends;
 * GetPath returns Points.
 */
using System;
public interface IAsyncOperation : IAsyncResult {
    void BeginRead(int x, int y, int width, int height, int spacing, int limit, IGridSize grid, object state);
    void EndRead();
    void Step();
    System.Collections.Generic.List<Mineria.Data.Point> GetPath();
}
