/*
 * Copies the skinned mesh on Start and rewrites its UV coordinates, so the shared mesh asset is
 * left unchanged.
 */
using UnityEngine;

namespace Mineria.GUI
{
    public class UVModifier : MonoBehaviour
    {
        public Vector2 Offset;
        public Vector2 Scale;

        void Start()
        {
            var skin = GetComponent<SkinnedMeshRenderer>();
            if (skin != null)
            {
                var newmesh = (Mesh)Mesh.Instantiate(skin.sharedMesh);
                var uvs = newmesh.uv;
                if (uvs != null)
                {
                    for (int i = 0; i < uvs.Length; i++)
                    {
                        // Divides by Scale and then adds Offset: uv 0.5 with Scale 2 and Offset
                        // 0.25 gives 0.5.
                        uvs[i].x = uvs[i].x / Scale.x + Offset.x;
                        uvs[i].y = uvs[i].y / Scale.y + Offset.y;
                    }
                    newmesh.uv = uvs;
                    // Only this renderer gets the copy.
                    skin.sharedMesh = newmesh;
                }
            }
        }
    }
}
