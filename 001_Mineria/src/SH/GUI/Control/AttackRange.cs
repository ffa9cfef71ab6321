using System.Linq;
using UnityEngine;
using Mineria.GUI;

namespace SH.GUI.Control {
	public class AttackRange : MonoBehaviour {
		public Material Grid;
		public TileMap Tiles;
		public float Period = 1f;       // Duration of full period, in seconds 
		public float MinScale = 0.9f;   // Minimum scale of tiles -- relative standard-scaled tile
		public float MaxScale = 1f;     // Maximum scale of tiles. 
		void Update() {
			if (Tiles != null) {
				int x, y;
				float phase;
				float scale;
				// Phase is Time.time modulo Period: with Period 1 at time 2.3, current is 2 and
				// phase 0.3. Period must be nonzero.
				int current = (int)(Time.time / Period);
				phase = Time.time - Period * current;
				scale = 1f;
				if (phase < Period / 2f) {                      // First half of cycle, move from MinScale to MaxScale
					scale = Mathf.Lerp(MinScale, MaxScale, (phase) / (Period / 2f));
				} else {                                        // Second half, move from MaxScale to MinScale
					// Ratio falls from 1 at mid-period to 0 at period end, so the pulse returns
					// smoothly to MinScale.
					scale = Mathf.Lerp(MinScale, MaxScale, 2f - phase / (Period / 2f));
				}
				for (x = 0; x < Tiles.Width; x++) {
					for (y = 0; y < Tiles.Height; y++) {
						if (Tiles.Tiles[x, y] != null && Tiles.Tiles[x, y].TileID != 3)	// Ignore TileID 3
							Tiles.Tiles[x, y].Scale = scale;
					}
				}
				Tiles.UpdateTileMap();
			}
		}
	}
}
