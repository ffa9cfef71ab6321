/*
 * Keeps one shared map from world objects to UI objects and moves each UI object so it sits over
 * its target on screen. A target's anchor point is projected through the main camera into viewport
 * space. If it falls outside the view, the UI object is deactivated; otherwise the point is mapped
 * back through the UI camera and snapped to whole local units. Initialize must supply both cameras
 * before any positioning happens, and every static entry point locks the single instance.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Mineria;
using Mineria.Data;

namespace Mineria.GUI
{
    public class UIFollowTarget : DisposableObject
    {
        /// <summary>
        /// Private, so s_instance is the only instance, and the map exists before Initialize runs.
        /// </summary>
        UIFollowTarget()
        {
            _mapUITargets = new Dictionary<GameObject, GameObject>();
        }

        void _UpdateTargets()
        {
            // Without both cameras nothing moves, so registered targets wait until Initialize has
            // been called.
            if (_mainCamera != null && _uiCamera != null)
            {
                foreach (var kvp in _mapUITargets)
                {
                    _UpdateUITarget(kvp.Key, kvp.Value);
                }
            }
        }

        void _UpdateUITarget(GameObject goTarget, GameObject goFollow)
        {
            var worldPos = goTarget.transform.position;

            var goRender = goTarget.GetComponent<SpriteRenderer>();
            if (goRender != null)
            {
                // For sprites the anchor is a point above the pivot, and dividing by the object's
                // own y scale cancels that scale in TransformPoint: a scale of 2 gives local 0.6,
                // which still lands 1.2 units up.
                worldPos = goRender.transform.TransformPoint(new Vector3(0, (1.2f) / goTarget.transform.localScale.y, 0));
            }
            else
            {
                // Otherwise the max corner of the first renderer's bounds is used, and with no
                // renderer at all the transform position stays.
                var render = goTarget.GetComponentInChildren<Renderer>();
                if (render != null)
                    worldPos = render.bounds.max;
            }
            var pos = _mainCamera.WorldToViewportPoint(worldPos);
            // Perspective views also need z > 0 so points behind the camera are hidden, and a
            // point exactly on an edge counts as outside.
            bool bVisible = (_mainCamera.isOrthoGraphic || pos.z > 0) &&
                pos.x > 0 && pos.x < 1 &&
                pos.y > 0 && pos.y < 1;
            goFollow.SetActive(bVisible);

            if (bVisible)
            {
                // pos.z, the depth from the main camera, is reused as the distance for the UI
                // camera; local z is reset to 0 below.
                goFollow.transform.position = _uiCamera.ViewportToWorldPoint(pos);
                pos = goFollow.transform.localPosition;
                // Flooring keeps whole units, so 12.7 becomes 12 and -3.2 becomes -4.
                pos.x = Mathf.FloorToInt(pos.x);
                pos.y = Mathf.FloorToInt(pos.y);
                pos.z = 0;
                goFollow.transform.localPosition = pos;
            }
        }

        #region IDisposable Implementation

        /// <summary>
        /// Only forgets the pairs; the UI objects themselves are left as they are.
        /// </summary>
        protected override void _DisposeInternal()
        {
            _mapUITargets.Clear();
        }

        #endregion

    #region Static Methods

        /// <summary>
        /// Clears all registrations, so targets registered earlier must register again.
        /// </summary>
        public static void Initialize(Camera camMain, Camera camUI)
        {
            lock (s_instance)
            {
                s_instance._mainCamera = camMain;
                s_instance._uiCamera = camUI;
                s_instance._mapUITargets.Clear();
            }
        }

        public static void UpdateTargets()
        {
            lock (s_instance)
            {
                s_instance._UpdateTargets();
            }
        }

        public static void UpdateTarget(GameObject goTarget)
        {
            lock (s_instance)
            {
                GameObject goFollow;
                if (s_instance._mapUITargets.TryGetValue(goTarget, out goFollow) && s_instance._mainCamera != null && s_instance._uiCamera != null)
                {
                    s_instance._UpdateUITarget(goTarget, goFollow);
                }
            }
        }

        /// <summary>
        /// Registering the same target again replaces its follow object, and placement happens at
        /// once if the cameras are set.
        /// </summary>
        public static void RegisterTarget(GameObject goTarget, GameObject goFollow)
        {
            lock (s_instance)
            {
                s_instance._mapUITargets[goTarget] = goFollow;
                if (s_instance._mainCamera != null && s_instance._uiCamera != null)
                    s_instance._UpdateUITarget(goTarget, goFollow);
            }
        }

        public static void UnregisterTarget(GameObject goTarget)
        {
            lock (s_instance)
            {
                s_instance._mapUITargets.Remove(goTarget);
            }
        }

    #endregion
        Camera _uiCamera;
        Camera _mainCamera;
        /// <summary>
        /// Created with the type, and also used as the lock object by every static method.
        /// </summary>
        static UIFollowTarget s_instance = new UIFollowTarget();
        Dictionary<GameObject, GameObject> _mapUITargets;
    }
}
