using System.Collections.Generic;
using System.ComponentModel;

namespace Mineria.Data
{
    /// <summary>
    /// The property names one change event carries: a single name, or every name of a batch.
    /// </summary>
    public class PropertyNameCollection
    {
        private readonly HashSet<string> m_Names = new HashSet<string>();

        public PropertyNameCollection(PropertyChangedEventArgs e)
        {
            ObservableEntity.BatchChangedEventArgs batch = e as ObservableEntity.BatchChangedEventArgs;
            if (batch != null)
            {
                m_Names.UnionWith(batch.Names);
            }
            else if (e != null && e.PropertyName != null)
            {
                m_Names.Add(e.PropertyName);
            }
        }

        /// <summary>
        /// True when any of the given names is in the event.
        /// </summary>
        public bool Contains(params object[] names)
        {
            for (int i = 0; i < names.Length; i++)
            {
                if (names[i] != null && m_Names.Contains(names[i].ToString()))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
