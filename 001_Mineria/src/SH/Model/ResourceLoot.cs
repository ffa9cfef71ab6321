/*
 * Holds amounts of crystal, mithril and gold. Increase and Decrease add or subtract another loot
 * field by field, and a null argument leaves the amounts unchanged.
 */
using fastJSON;
using Mineria.Data;

namespace SH.Model
{
    public class ResourceLoot : CloneableObject
    {
        [SerializedName("A")]
        public long Crystal;
        
        [SerializedName("B")]
        public long Mithril;

        [SerializedName("C")]
        public long Gold;
        
        public ResourceLoot()
        {
            
        }

        public void Increase(ResourceLoot loot)
        {
            if (loot != null)
            {
                Crystal += loot.Crystal;
                Mithril += loot.Mithril;
                Gold += loot.Gold;
            }
        }
        
        public void Decrease(ResourceLoot loot)
        {
            if (loot != null)
            {
                Crystal -= loot.Crystal;
                Mithril -= loot.Mithril;
                Gold -= loot.Gold;
            }
        }

        /// <summary>
        /// Recomputed from the three amounts on every read. Decrease has no floor, so an amount can
        /// go below zero.
        /// </summary>
        public int Hash { get { return MathUtils.ComputeHash(new object[] { Crystal, Mithril, Gold }); } }
    }
}
