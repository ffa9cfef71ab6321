/*
 * Read-only string ID and DateTime timestamp that an item exposes for timestamp-based caching.
 */
using System;

namespace Mineria.Data {
    public interface ITimestampBasedCacheItem {
        string ItemID {  get;  }
        DateTime Timestamp {  get;  }
    }
}
