/*
 * Shows one of several sprites on a renderer, chosen by index; an index out of range hides the
 * renderer.
 */
using UnityEngine;
using System;

namespace Mineria.GUI
{
    public class UISpriteArray : MonoBehaviour
    {
        public SpriteRenderer Render;
        public Sprite[] Sprites;
        int _index;
        public int Index
        {
            get
            {
                return _index;
            }
            set
            {
                _index = value;
                // With no renderer the index is only stored.
                if (Render != null)
                {
                    if (0 <= _index && _index < Sprites.Length)
                    {
                        Render.enabled = true;
                        Render.sprite = Sprites[_index];
                    }
                    else
                    {
                        Render.enabled = false;
                    }
                }
            }
        }
    }
}
