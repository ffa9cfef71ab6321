/*
 * Renders one building model into an offscreen RenderTexture. The constructor claims a layer name
 * from a static pool of ten and loads a camera prefab that draws only that layer into a new
 * texture. It then loads the model's art prefab under the camera root on the same layer. With the
 * pool empty nothing is built and GetTexture returns null, so at most ten snapshots render at
 * once. Disposing destroys the objects and texture and returns the layer.
 */
using System;
using System.Collections.Generic;
using Mineria.Data;
using UnityEngine;

public sealed class ModelSnapshot: DisposableObject
{
  private RenderTexture mRenderTexture;
  private Camera mCamera;
  private GameObject mMapDetailedBundle;
  private GameObject mRoot;
  private string mLayer;

  public ModelSnapshot(RecordRange setting, int width, int height)
  {
    mLayer = _FindIdleLayer();
    if (!string.IsNullOrEmpty(mLayer))
    {
      mRoot = ReferenceUtil.LoadPrefab(string.Format("NGUIPrefabs/{0}", "Map/MapCamera"));
      mCamera = mRoot.GetChild<Camera>("Camera");
      // The float cast keeps the ratio fractional; 300 by 200 gives 1.5, not integer 1.
      mCamera.aspect = (float)width / height;
      mRenderTexture = new RenderTexture(width, height, 16);

      mCamera.targetTexture = mRenderTexture;
      mCamera.cullingMask = (1 << LayerMask.NameToLayer(mLayer));

      // Building widths other than 8, 6 and 4 keep the prefab camera's own orthographic size.
      switch(setting.Building.Width)
      {
        case 8:
            mCamera.orthographicSize = 0.8f;
            break;
        case 6:
            mCamera.orthographicSize = 0.8f;
            break;
        case 4:
            mCamera.orthographicSize = 0.6f;
            break;
      }

      mMapDetailedBundle = ReferenceUtil.LoadPrefab(setting.Art.gyc);
      mMapDetailedBundle.transform.parent = mRoot.transform;
      mMapDetailedBundle.transform.localPosition -= new Vector3(0, CoordinateConverter.TileSize, 0);
      // Recursive, so every child of the model lands on the culled layer, not only its root.
      mMapDetailedBundle.SetLayerRecursively(LayerMask.NameToLayer(mLayer));
    }
  }

  private static List<string> mFreeLayers = new List<string>(new string[] { "Map_9", "Map_8", "Map_7", "Map_6", "Map_5", "Map_4", "Map_3", "Map_2", "Map_1", "Map_0" });
	
	private static string _FindIdleLayer()
	{
    string result = null;
		lock (mFreeLayers) {
			if (mFreeLayers.Count > 0) {
				result = mFreeLayers[0];
				mFreeLayers.RemoveAt(0);
			}
		}
		return result;
	}
	
	private static void _ReleaseLayer(string layer)
	{
		lock (mFreeLayers) {
			// The Contains check keeps a layer out of the pool twice if it is released more than
			// once.
			if (!mFreeLayers.Contains(layer)) {
				mFreeLayers.Add(layer);
			}
		}
	}

  public RenderTexture GetTexture()
  {
    return mRenderTexture;
  }

  protected override void _DisposeInternal()
  {
    ReferenceUtil.DestroyAndClear(ref mRoot);
    ReferenceUtil.DestroyAndClear(ref mMapDetailedBundle);

    if (!string.IsNullOrEmpty(mLayer)) {
      ModelSnapshot._ReleaseLayer(mLayer);
      // Clearing the name stops a repeated dispose from returning the layer a second time.
      mLayer = null;
		}
    
    if(mRenderTexture != null) {
      GameObject.Destroy(mRenderTexture);
      mRenderTexture = null;
    }
  }
}
