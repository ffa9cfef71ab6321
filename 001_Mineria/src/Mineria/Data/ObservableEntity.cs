using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Mineria.Data
{
    /// <summary>
    /// Base of the model classes. A property set through _SetProperty raises PropertyChanged when
    /// its value changes. Between BeginUpdate and the matching EndUpdate the names are collected
    /// and sent as one event; PropertyNameCollection reads them back.
    /// </summary>
    public class ObservableEntity : DisposableObject, INotifyPropertyChanged, IBatchableUpdate, ICloneable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private int m_UpdateDepth;
        private List<string> m_ChangedNames = new List<string>();

        public void BeginUpdate()
        {
            m_UpdateDepth++;
        }

        /// <summary>
        /// The outermost EndUpdate sends the collected names, each once, if any changed.
        /// </summary>
        public void EndUpdate()
        {
            if (m_UpdateDepth > 0 && --m_UpdateDepth == 0 && m_ChangedNames.Count > 0)
            {
                string[] names = m_ChangedNames.ToArray();
                m_ChangedNames.Clear();
                _RaisePropertyChanged(new BatchChangedEventArgs(names));
            }
        }

        protected void _SetProperty<T>(string propertyName, ref T field, T value)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                _NotifyPropertyChanged(propertyName);
            }
        }

        protected void _NotifyPropertyChanged(string propertyName)
        {
            if (m_UpdateDepth > 0)
            {
                if (!m_ChangedNames.Contains(propertyName))
                {
                    m_ChangedNames.Add(propertyName);
                }
            }
            else
            {
                _RaisePropertyChanged(new PropertyChangedEventArgs(propertyName));
            }
        }

        private void _RaisePropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// A shallow copy with no listeners and no batch open.
        /// </summary>
        public virtual object Clone()
        {
            ObservableEntity clone = (ObservableEntity)MemberwiseClone();
            clone.PropertyChanged = null;
            clone.m_UpdateDepth = 0;
            clone.m_ChangedNames = new List<string>();
            return clone;
        }

        protected override void _DisposeInternal()
        {
            PropertyChanged = null;
        }

        /// <summary>
        /// PropertyName stays null, the usual sign that several properties changed at once.
        /// </summary>
        internal sealed class BatchChangedEventArgs : PropertyChangedEventArgs
        {
            public readonly string[] Names;

            public BatchChangedEventArgs(string[] names) : base(null)
            {
                Names = names;
            }
        }
    }
}
