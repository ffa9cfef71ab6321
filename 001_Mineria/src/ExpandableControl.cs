/// <summary>
/// A grid tile that may take a whole column of the grid; the method tells whether it does.
/// </summary>
public interface ExpandableControl
{
	bool __nc936b2174debf0d3df92e225();
}
