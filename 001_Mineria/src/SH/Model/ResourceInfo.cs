/*
 * Holds a resource tile's stock, capacity, hourly production and last harvest time, and estimates
 * how much can be collected now against server time.
 */
using System;
using Mineria.Data;
using fastJSON;

namespace SH.Model
{
    public class ResourceInfo : ObservableEntity
    {
        [SerializedName("A")]
        public long Inventory;

        [SerializedName("B")]
        public long Capacity;
        
        [SerializedName("D")]
        public long Production;
        
        [SerializedName("E")]
        public DateTime LastHarvest;
        
        public ResourceInfo()
        {
            
        }
        
        [Transient]
        public long HarvestCapacity
        {
            get { return Math.Min(Inventory, Capacity); }
        }
        
        // Find the minimum of 
        // 1) current inventory
        // 2) time * production
        // 3) capacity
        public float CalculateAccumulatedResource()
        {
            // Production is per hour: elapsed seconds times Production, divided by 3600. For
            // example, 1800 s at 3600 per hour gives 1800, capped to 1000 when Inventory is 1000
            // and Capacity is 5000.
            return Math.Min((float)Math.Min(Capacity, Inventory), (float)(ServerClock.Now() - LastHarvest).TotalSeconds * Production / 3600.0f);
        }
    }
}
