using SH.GUI.Control;
using UnityEngine;
using Mineria.Data;
using Mineria.GUI;

/// <span class="code-summary">Instance of a combat grid. Only allow one active at any time</span>
public sealed class SelectionRingView : DisposableObject
{
    private GameObject ringObject;
    private GameObject highlightObject;
    private SelectionRing selectionRing;
    private int highlightLevel;

    /// <span class="code-summary">Initializes a new instance of the class and loads the selection ring under the given parent</span>
    /// <param name="size">Size.</param>
    /// <param name="parent">Parent.</param>
    public SelectionRingView(int size, Transform parent)
    {
        ringObject = ReferenceUtil.LoadPrefab(StringTable.Get2(1990715891));        
        // Assigning transform.parent keeps the prefab's world position rather than resetting it to
        // the parent's origin.
        ringObject.transform.parent = parent;
        
        selectionRing = ringObject.GetComponent<SelectionRing>();
        selectionRing.Init();
        selectionRing.Size = size;
    }

    /// <span class="code-summary">Creates a new instance.</span>
    /// <returns>The new instance.</returns>
    /// <param name="size">Size.</param>
    /// <param name="parent">Parent.</param>
    public static SelectionRingView Create(int size, Transform parent)
    {
        return new SelectionRingView(size, parent);
    }

    /// <span class="code-summary">Gets the GameObject that contains the combat grid</span>
    public GameObject GetRingObject()
    {
        return ringObject;
    }

    /// <span class="code-summary">Gets the size of the combat grid</span>
    public int GetSize()
    {
        return selectionRing.Size;
    }

    /// <span class="code-summary">Sets the size of the combat grid</span>
    public void SetSize(int value)
    {
        selectionRing.Size = value;
    }

    /// <span class="code-summary">Gets the size of the selection cursor</span>
    public int GetHighlightLevel()
    {
        return highlightLevel;
    }

    /// <span class="code-summary">Sets the size of the selection cursor</span>
    public void SetHighlightLevel(int value)
    {
        highlightLevel = value;
        // Level 0 destroys the highlight. Any other level creates the highlight once and then only
        // rescales it.
        if (highlightLevel == 0)
        {
            ReferenceUtil.DestroyAndClear<GameObject>(ref highlightObject);
        }
        else
        {
            if (highlightObject == null)
            {
                highlightObject = ReferenceUtil.LoadPrefab(StringTable.Get2(1990715803));
                // The highlight is parented to the ring, so destroying the ring also removes it.
                highlightObject.transform.parent = ringObject.transform;
            }
            // The uniform scale is level times tile size. For example, level 3 with a TileSize of
            // 2 gives a scale of 6.
            highlightObject.transform.localScale = Vector3.one * highlightLevel * CoordinateConverter.TileSize;
        }
    }

    /// <span class="code-summary">Determines whether the combat grid is valid given the attacking unit's position</span>
    /// <returns><c>true</c> if this instance is valid; otherwise, <c>false</c>.</returns>
    public bool GetValid()
    {
        return selectionRing.IsValid;
    }

    /// <span class="code-summary">Sets the state of the combat grid. Set to true to indicate that an attack may take place.</span>
    /// <param name="value">If set to <c>true</c> value.</param>
    public void SetValid(bool value)
    {
        selectionRing.IsValid = value;
    }

    /// <span class="code-summary">Gets the visible flag :o)</span>
    /// <value><c>true</c> if this instance is grid visible; otherwise, <c>false</c>.</value>
    public bool GetGridVisible()
    {
        return selectionRing.IsGridVisible;
    }

    public void SetGridVisible(bool value)
    {
        selectionRing.IsGridVisible = value;
    }

    /// <span class="code-summary">Cleanup resources before disposing of the instance</span>
    protected override void _DisposeInternal()
    {
        // The tiles are released before the ring object, and both references are reset.
        ReferenceUtil.DestroyAndClear<TileMap>(ref selectionRing.Tiles);
        ReferenceUtil.DestroyAndClear<GameObject>(ref ringObject);
    }
}
