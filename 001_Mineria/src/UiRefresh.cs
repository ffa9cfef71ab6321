/*
 * Static helpers for NGUI layouts. They refresh anchors down a hierarchy, set anchor update modes,
 * snap labels and simple sprites to whole screen pixels, lay children out left to right, stretch a
 * widget over a transform, resize box colliders and scale a layout by a zoom factor. Most walk the
 * whole hierarchy, either by recursion over child transforms or with GetComponentsInChildren.
 * Scaling and collider resizing change only objects on one named layer but still walk into every
 * child.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class UiRefresh
{

	/// <summary>
	/// Orders widgets by local x, lowest first.
	/// </summary>
	static System.Comparison<UIWidget> CompareFunc = delegate (UIWidget x, UIWidget y) {
		Vector3 pos1 = x.transform.localPosition;
		Vector3 pos2 = y.transform.localPosition;
		return pos1.x.CompareTo(pos2.x);
	};
	/// <summary>
	/// Recursively set the specified anchor update mode for all UI components down the line.
	/// </summary>

	static public void UpdateAnchorsRecursive (GameObject go, UIRect.AnchorUpdate anchorUpdate)
	{
		// Anchors are reset before the update mode is set, and pixels are snapped last, so
		// snapping works on positions the anchors have already placed.
		ResetAnchorsRecursive(go);

		SetAnchorUpdateMode(go.GetComponents<UIRect>(), anchorUpdate);
		// GetComponentsInChildren is called without includeInactive, so rects under inactive
		// children are left as they were.
		SetAnchorUpdateMode(go.GetComponentsInChildren<UIRect>(), anchorUpdate);
		SnapToPixels(go.transform);
    }

	static public void SetAnchorUpdateMode (UIRect[] uiRects, UIRect.AnchorUpdate anchorUpdate) {

		if (uiRects != null) {
			for (int j = 0; j < uiRects.Length; j++)
			{
				uiRects[j].updateAnchors = anchorUpdate;
			}
		}
	}

	/// <summary>
	/// Recursively reset and update the specified UI component's anchors.
	/// </summary>

	static public void ResetAnchorsRecursive (GameObject go)
	{
		ResetAndUpdateAnchors2(go.GetComponents<UIRect>());
		ResetAndUpdateAnchors2(go.GetComponentsInChildren<UIRect>());
	}

	static public void ResetAndUpdateAnchors2 (UIRect[] uiRects) {
		if (uiRects != null) {
			for (int j = 0; j < uiRects.Length; j++)
			{
				uiRects[j].ResetAndUpdateAnchors();
			}
		}
	}

	static public void AlignHorizontal(GameObject go, float space) {
		List<UIWidget> widgetList = new List<UIWidget> ();
		// Only direct children with a UIWidget take part.
		int i = 0;
		for (; i < go.transform.childCount; i++)
		{
			Transform child = go.transform.GetChild(i);
			UIWidget widget = child.GetComponent<UIWidget>();
			if(widget != null) {
				widgetList.Add(widget);
			}
		}
		widgetList.Sort (CompareFunc);
        // The leftmost widget stays put; each next one is placed space after the right edge of the
        // one before.
        if (widgetList.Count > 0)
        {
            for (i = 1; i < widgetList.Count; ++i)
            {
                // Right edge is x + (1 - pivot.x) * width * scale.x; e.g. x 0, pivot 0.5, width
                // 100, scale 1 and space 10 give 60, and a 40-wide next widget with pivot 0.5
                // lands at 80.
                float offset = widgetList[i - 1].transform.localPosition.x + (1 - widgetList[i - 1].pivotOffset.x) * widgetList[i - 1].width * widgetList[i - 1].transform.localScale.x + space;
                Vector3 pos = widgetList[i].transform.localPosition;
                pos.x = offset + widgetList[i].width * widgetList[i].pivotOffset.x * widgetList[i].transform.localScale.x;
                widgetList[i].transform.localPosition = pos;
            }
        }
	}

	static public void SnapToPixels (Transform transform)
	{
		// Needs a current UI camera; without one this node is left alone but children are still
		// visited.
		if (transform != null && UICamera.currentCamera) {
			bool found = transform.GetComponent<UILabel>() != null;
			if (!found) {
				UISprite sprite = transform.GetComponent<UISprite>();
				// Only labels and simple sprites are snapped.
				found = sprite != null && sprite.type == UIBasicSprite.Type.Simple;
			}

			if (found)
			{
				// Round the local coordinates
				Vector3 screenPos = UICamera.currentCamera.WorldToScreenPoint(transform.position);
				// The fractional screen offset is subtracted from the local position, e.g. screen
				// x 100.3 moves it by -0.3; offsets within 0.01 are left.
				float x = screenPos.x - Mathf.Round(screenPos.x);
				if (Mathf.Abs(x) > 0.01f) transform.localPosition -= new Vector3(x, 0f, 0f);
				float y = screenPos.y - Mathf.Round(screenPos.y);
				if (Mathf.Abs(y) > 0.01f) transform.localPosition -= new Vector3(0f, y, 0f);
			}
		}

		// Children are visited whether or not this node was snapped.
		for (int i = 0; i < transform.childCount; ++i) SnapToPixels(transform.GetChild(i));
    }

	static public void AnchorToParent(GameObject gameObject) {
		AnchorToTransform(gameObject.transform.parent, gameObject);
	}

	static public void AnchorToTransform (Transform transform, GameObject gameObject)
	{
		UIWidget widget = gameObject.GetComponent<UIWidget>();
		if(widget != null) {
			widget.bottomAnchor.target = transform;
			widget.leftAnchor.target = transform;
			widget.rightAnchor.target = transform;
			widget.topAnchor.target = transform;

			// Left and bottom sit at relative 0 and right and top at relative 1, all with zero
			// offset, so the widget fills the target.
			widget.bottomAnchor.Set(0f, 0f);
			widget.leftAnchor.Set(0f, 0f);
			widget.rightAnchor.Set(1f, 0f);
			widget.topAnchor.Set(1f, 0f);

			// Reset and update apply the new anchors at once. Objects without a UIWidget are left
			// unchanged.
			widget.ResetAnchors();
			widget.UpdateAnchors();
		}
    }

	static public bool UpdateColliderSizes (GameObject gameObject) {
		bool updated = false;
        if (gameObject) {
            // Only objects on the layer named by the string table are resized; their children are
            // checked anyway.
            if (gameObject.layer == LayerMask.NameToLayer(StringTable.Get2(1990702454))){
    			UIWidget widget = gameObject.GetComponent<UIWidget>();
    			BoxCollider collider = gameObject.GetComponent<BoxCollider>();
                if (null != widget && null != collider) {
        	    	if(widget.autoResizeBoxCollider) {
        				// Only widgets that auto-resize their collider and whose collider size
        				// differs from the widget's width or height are updated.
        				if (widget.width != collider.size.x || widget.height != collider.size.y) {
        					NGUITools.UpdateWidgetCollider(gameObject);
							updated = true;
        				}
        			}
        		}
		    }

            for (int i = 0; i < gameObject.transform.childCount; i++) {
                // Returns true when any object in the subtree was updated; the OR assignment keeps
                // visiting all children.
                updated |= UpdateColliderSizes(gameObject.transform.GetChild(i).gameObject);
            }
        }
		return updated;
    }

	static public void ScaleLayout(GameObject gameObject, float zoom) {
		if(gameObject) {
			if (gameObject.layer == LayerMask.NameToLayer(StringTable.Get2(1990702454))){
				// Only x and y are zoomed: zoom 1.5 turns (100, 40, 5) into (150, 60, 5).
				gameObject.transform.localPosition = RecursivelyZoom(gameObject.transform.localPosition, zoom);
				RecursivelyZoom<UIWidget>(gameObject, zoom);
				RecursivelyZoom<UIGrid>(gameObject, zoom);
				RecursivelyZoom<UIPanel>(gameObject, zoom);
				RecursivelyZoom<Mineria.GUI.UIPrefabLoader>(gameObject, zoom);
				RecursivelyZoom<BoxCollider>(gameObject, zoom);
				RecursivelyZoom<Mineria.GUI.VirtualizedListView>(gameObject, zoom);
				RecursivelyZoom<Mineria.GUI.VirtualizedListView2>(gameObject, zoom);
			}
		    for(var i = 0; i < gameObject.transform.childCount; i++) {
		    	ScaleLayout(gameObject.transform.GetChild(i).gameObject, zoom);
		    }
		}
	}

	static void RecursivelyZoom<T>(GameObject toZoom, float zoom) where T: Component {
		// Only this object's components are read; ScaleLayout does the walking down. Each
		// component goes to the overload for its runtime type, taking the first match in this
		// order.
		T[] targets = toZoom.GetComponents<T>();
		if(targets != null) {
			for(var i = 0; i < targets.Length; i++) {
				if(targets[i] is UIWidget) {
					RecursivelyZoom(targets[i] as UIWidget, zoom);
				}
				else if(targets[i] is UIGrid) {
					RecursivelyZoom(targets[i] as UIGrid, zoom);
				}
				else if(targets[i] is UIPanel) {
					RecursivelyZoom(targets[i] as UIPanel, zoom);
				}
				else if(targets[i] is BoxCollider) {
					RecursivelyZoom(targets[i] as BoxCollider, zoom);
				}
				else if(targets[i] is Mineria.GUI.UIPrefabLoader) {
					RecursivelyZoom(targets[i] as Mineria.GUI.UIPrefabLoader, zoom);
				}
				else if(targets[i] is Mineria.GUI.VirtualizedListView) {
					RecursivelyZoom(targets[i] as Mineria.GUI.VirtualizedListView, zoom);
				}
				else if(targets[i] is Mineria.GUI.VirtualizedListView2) {
					RecursivelyZoom(targets[i] as Mineria.GUI.VirtualizedListView2, zoom);
				}
			}
		}
    }

	static void RecursivelyZoom(BoxCollider boxCollider, float zoom) {
		UIWidget uiWidget = boxCollider.GetComponent<UIWidget>();
		// Colliders of auto-resizing widgets are skipped.
		if(uiWidget == null || !uiWidget.autoResizeBoxCollider) {
			boxCollider.size *= zoom;
			boxCollider.center *= zoom;
		}
	}

	static void RecursivelyZoom(UIGrid uiGrid, float zoom) {
		uiGrid.cellWidth *= zoom;
		uiGrid.cellHeight *= zoom;
	}

	static void RecursivelyZoom(UIPanel uiPanel, float zoom) {
		// Unanchored panels are left unchanged.
		if(uiPanel.isAnchored) {
			RecursivelyZoom(uiPanel.leftAnchor, zoom);
			RecursivelyZoom(uiPanel.rightAnchor, zoom);
			RecursivelyZoom(uiPanel.topAnchor, zoom);
			RecursivelyZoom(uiPanel.bottomAnchor, zoom);
		}
	}

	static void RecursivelyZoom(UIWidget widget, float zoom) {
		// Anchored widgets get only their anchor offsets scaled, not their size.
		if(widget.isAnchored) {
			RecursivelyZoom(widget.leftAnchor, zoom);
			RecursivelyZoom(widget.rightAnchor, zoom);
			RecursivelyZoom(widget.topAnchor, zoom);
			RecursivelyZoom(widget.bottomAnchor, zoom);
		} else if(widget is UILabel) {
			UILabel label = widget as UILabel;
			// Font size rounds up: 15 at zoom 1.1 gives 17.
			label.fontSize = (int)Math.Ceiling(label.fontSize*zoom);
			switch(label.overflowMethod) {
				case UILabel.Overflow.ClampContent:
				case UILabel.Overflow.ShrinkContent:
					widget.width = (int)(widget.width*zoom);
					widget.height = (int)(widget.height*zoom);
					break;
				// For ResizeHeight only the width is scaled; ResizeFreely and other modes keep
				// their size.
				case UILabel.Overflow.ResizeHeight:
					widget.width = (int)(widget.width*zoom);
					break;
				case UILabel.Overflow.ResizeFreely:
					break;
				default:
					break;
			}
		} else {
            // Sizes are cut to int: width 101 at zoom 1.5 becomes 151.
            widget.width = (int)(widget.width * zoom);
            widget.height = (int)(widget.height * zoom);
		}
	}

	static Vector3 RecursivelyZoom(Vector3 pos, float zoom) {
		pos.x = pos.x*zoom;
		pos.y = pos.y*zoom;
		return pos;
	}

	static void RecursivelyZoom(UIRect.AnchorPoint anchor, float zoom) {
		if(anchor != null && anchor.target != null) {
			// The relative part stays and only the pixel offset is scaled. Anchors without a
			// target are skipped.
			anchor.Set(anchor.relative, anchor.absolute*zoom);
		}
	}

	static void RecursivelyZoom(Mineria.GUI.UIPrefabLoader prefabLoader, float zoom) {
		// Only loaders with IsUIObject are scaled; edges are scaled when anchored, and the offset
		// otherwise.
		if(prefabLoader.IsUIObject) {
			prefabLoader.Width = (int)(prefabLoader.Width*zoom);
			prefabLoader.Height = (int)(prefabLoader.Height*zoom);
			if(prefabLoader.AnchorTarget) {
				prefabLoader.Left = (int)(prefabLoader.Left*zoom);
				prefabLoader.Right = (int)(prefabLoader.Right*zoom);
				prefabLoader.Top = (int)(prefabLoader.Top*zoom);
				prefabLoader.Bottom = (int)(prefabLoader.Bottom*zoom);
			} else {
				prefabLoader.Offset = RecursivelyZoom(prefabLoader.Offset, zoom);
			}
		}
	}

	static void RecursivelyZoom(Mineria.GUI.VirtualizedListView listView, float zoom) {
		listView.LeftMargin *= zoom;
		listView.TopMargin *= zoom;
		listView.RightMargin *= zoom;
		listView.BottomMargin *= zoom;
		listView.ItemHeight *= zoom;
		listView.ItemWidth *= zoom;
	}

	/// <summary>
	/// The second list view type has only its margins scaled, not item sizes.
	/// </summary>
	static void RecursivelyZoom(Mineria.GUI.VirtualizedListView2 listView, float zoom) {
		listView.LeftMargin *= zoom;
		listView.TopMargin *= zoom;
		listView.RightMargin *= zoom;
		listView.BottomMargin *= zoom;
    }
}
