/*
 * Builds a child object whenever the Prefab name changes and lays it out with the inspector
 * settings. A name starting with "http:" makes a texture child: the image is read from the local
 * cache, and if that fails a coroutine downloads it, saves it to the cache and reads it back.
 * Other names are added as a UI child, or loaded and reparented when IsUIObject is false.
 * _reposition then applies offset, rotation, scale or widget size, depth and anchors, and it runs
 * again after a download finishes.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Mineria.GUI
{
    public class UIPrefabLoader : MonoBehaviour
    {
        /// <summary>
        /// _prefab and _go change together in the Prefab setter: the name and the object built from
        /// it.
        /// </summary>
        string _prefab;
        GameObject _go;

        public Vector3 Offset;
        public Vector3 Rotation;
        public Vector3 Scale;

        public int Depth;
        public int Width;
        public int Height;

        public Transform AnchorTarget;
        public int Left;
        public int Right;
        public int Bottom;
        public int Top;

        /// <summary>
        /// Chooses the loading path, so it must be set before Prefab is assigned.
        /// </summary>
        public bool IsUIObject = true;
        /// <summary>
        /// Static, so one change applies to every loader; it names what is added as the holder for
        /// URL images.
        /// </summary>
        public static string DefaultTexture = "UI/Texture";

        public GameObject LoadedObject
        {
            get
            {
                return _go;
            }
        }

        public string Prefab
        {
            get
            {
                return _prefab;
            }
            set
            {
                // Assigning the same name does nothing; any other value destroys the current child
                // first, and null or empty leaves no child.
                if (_prefab != value)
                {
                    _prefab = value;
                    ReferenceUtil.DestroyAndClear(ref _go);
                    if (!string.IsNullOrEmpty(_prefab))
                    {
                        if (IsUIObject)
                        {
                            if (_prefab.StartsWith("http:"))
                            {
                                UITexture rnd = null;
                                _go = ReferenceUtil.AddChildComponent(DefaultTexture, gameObject);
                                rnd = _go.GetComponent<UITexture>();
                                // Each URL loader gets its own material.
                                rnd.material = new Material(Shader.Find("Unlit/Transparent Colored"));
                                try
                                {
                                    // A missing cache file throws, and any exception here starts
                                    // the download instead.
                                    _LoadImageFromCache(rnd);
                                }
                                catch
                                {
                                    StartCoroutine(_downloadTexture(_prefab, rnd));
                                }
                            }
                            else
                            {
                                _go = ReferenceUtil.AddChildComponent(_prefab, gameObject);
                            }
                        }
                        else
                        {
                            // Parented after loading; the local offset, rotation and scale come
                            // from _reposition below.
                            _go = ReferenceUtil.LoadPrefab(_prefab);
                            _go.transform.parent = transform;
                        }
                        // For URL images this runs before the texture exists and runs again when
                        // the download ends.
                        _reposition(_go);
                    }
                }
            }
        }

        public UIPrefabLoader Clone()
        {
            return Clone(gameObject);
        }

        /// <summary>
        /// Copies layout settings only, not Prefab, so the new loader builds nothing until Prefab
        /// is assigned; the overload without arguments adds it to this same object.
        /// </summary>
        public UIPrefabLoader Clone(GameObject goTarget)
        {
            var nl = goTarget.AddComponent<UIPrefabLoader>();
            nl.Offset = Offset;
            nl.Rotation = Rotation;
            nl.Scale = Scale;
            nl.Depth = Depth;
            nl.Width = Width;
            nl.Height = Height;
            nl.IsUIObject = IsUIObject;
            nl.AnchorTarget = AnchorTarget;
            nl.Left = Left;
            nl.Right = Right;
            nl.Bottom = Bottom;
            nl.Top = Top;
            return nl;
        }

        void _reposition(GameObject goTarget)
        {
            goTarget.transform.localPosition = Offset;
            goTarget.transform.localRotation = Quaternion.Euler(Rotation);
            // Scale is used only when Width or Height is 0; with both set, size goes through the
            // widget instead. For example, Width 200 with Height 0 applies Scale and leaves the
            // widget size untouched.
            if(Width == 0 || Height == 0)
            {
                goTarget.transform.localScale = Scale;
            }
            var widget = goTarget.GetComponent<UIWidget>();
            if (widget != null)
            {
                if (Width != 0 && Height != 0)
                {
                    widget.width = Width;
                    widget.height = Height;
                }
                widget.depth = Depth;
                if (AnchorTarget != null)
                {
                    widget.topAnchor.target = AnchorTarget;
                    widget.bottomAnchor.target = AnchorTarget;
                    widget.leftAnchor.target = AnchorTarget;
                    widget.rightAnchor.target = AnchorTarget;
                    // NGUI anchors: left and bottom are measured from the target's left and bottom
                    // edges (relative 0), right and top from its right and top edges (relative 1),
                    // each shifted by the pixel offset. Resetting and updating afterwards applies
                    // them at once.
                    widget.leftAnchor.Set(0f, Left);
                    widget.rightAnchor.Set(1f, Right);
                    widget.bottomAnchor.Set(0f, Bottom);
                    widget.topAnchor.Set(1f, Top);
                    widget.ResetAnchors();
                    widget.UpdateAnchors();
                }
            }
        }

        IEnumerator _downloadTexture(string url, UITexture Texture)
        {
            var Www = new WWW(url);
            // Polls once per frame until the request completes.
            while (!Www.isDone)
                yield return null;

            try
            {
                // this is false when the component was destroyed during the download; that case
                // and request errors both go to the catch and are only logged.
                if (this && Www.error == null && Www.bytes != null)
                {
                    // Stored under the escaped URL, the same key form _LoadImageFromCache builds
                    // from _prefab.
                    StorageHelper.SaveRawPictureFile(Www.bytes, WWW.EscapeURL(Www.url));
                    _LoadImageFromCache(Texture);
                    Www.Dispose();
                }
                else
                {
                    throw new Exception(Www.error);
                }
            }
            catch(Exception Failure)
            {
                DebugLog.LogErrorFormat(string.Format("ERROR: {0}=>{1}", url, Failure.ToString()), new object[0]);
            }
            finally
            {
                // Runs on success and failure alike.
                ReferenceUtil.DestroyAndClear(ref Www);
            }
            // Reached even after a failed download, as long as the texture still exists.
            if (Texture)
            {
                Texture.MakePixelPerfect();
                _reposition(Texture.gameObject);
            }
        }

        void _LoadImageFromCache(UITexture ut)
        {
            // A destroyed texture makes the method return without touching the cache.
            if (ut) // check if texture has not been destroyed
            {
                // Load the image into the texture
                var bytes = StorageHelper.ReadTemporaryBytes(WWW.EscapeURL(_prefab));
                if (bytes != null)
                {
                    // The 4x4 size is a starting point; LoadImage replaces it with the image's own
                    // size.
                    var tex = new Texture2D(4, 4, TextureFormat.DXT5, false);
                    tex.LoadImage(bytes);
                    ut.mainTexture = tex;
                }
                else
                {
                    throw new Exception("Loading cached image in " + WWW.EscapeURL(_prefab) + " failed. The file does not exist.");
                }
            }
        }
    }
}
