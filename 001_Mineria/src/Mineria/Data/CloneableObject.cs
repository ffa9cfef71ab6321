/*
 * Clone() returns a shallow MemberwiseClone copy, so referenced objects stay shared.
 */
using System;

namespace Mineria.Data
{
	public class CloneableObject : ICloneable
	{
        public CloneableObject()
		{
		}

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
