/*
 * Holds one tile's display properties with a dirty flag. A new tile starts dirty with Scale 1,
 * each setter marks it dirty only when the value actually changes, and a consumer reads IsDirty,
 * applies the tile and calls ClearDirtyFlag.
 */
using UnityEngine;

namespace Mineria.GUI
{
	public class Tile
	{
		///<summary>
		///	Rotation
		/// </summary>
		public enum ROTATION
		{
			ClockWise_0,
			ClockWise_90,
			ClockWise_180,
			ClockWise_270,
		}
		
		bool _isDirty;
		
		private Vector2 _Offset;
		private byte _TileID;
		private float _Scale;
		private bool _FlipX;
		private bool _FlipY;
		private ROTATION _Rotation;
		
		
		
		public Tile()
		{
			_isDirty = true;
			_Scale = 1;
		}
		
		public bool IsDirty
		{
			get
			{
				return _isDirty;
			}
		}
		
		
		public void ClearDirtyFlag()
		{
			_isDirty = false;
		}
		
		
		private void _SetProperty<T>(ref T a, T v)
		{
			// Comparison uses Equals, so after the flag is cleared, assigning Scale 1 to an
			// unchanged default tile leaves it clean.
			if (a == null || !a.Equals(v))
			{
				a = v;
				_isDirty = true;
			}
		}
		
		public Vector2 Offset
		{
			get { return _Offset; }
			set { _SetProperty(ref _Offset, value); }
		}

		public byte TileID
		{
			get { return _TileID; }
			set { _SetProperty(ref _TileID, value); }
		}
		
		public float Scale
		{
			get { return _Scale; }
			set { _SetProperty(ref _Scale, value); }
		}
		
		public bool FlipX
		{
			get { return _FlipX; }
			set { _SetProperty(ref _FlipX, value); }
		}

		public bool FlipY
		{
			get { return _FlipY; }
			set { _SetProperty(ref _FlipY, value); }
		}
		
		public ROTATION Rotation
		{
			get { return _Rotation; }
			set { _SetProperty(ref _Rotation, value); }
		}
	}
}
