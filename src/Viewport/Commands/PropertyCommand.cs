/*
 * A generic message that names a property and carries a value of type T, both fixed at
 * construction.
 */
using System;
using WaveEditor.Core.Services.Interfaces;

namespace WaveAssetViewer.Viewport.Commands
{
    public class PropertyCommand<T> : IMessage
    {
        private string propertyName;
        private T value;

        public PropertyCommand(string name, T value)
        {
            this.propertyName = name;
            this.value = value;
        }
        
        /// <summary>
        /// Reports the compile-time T, not the runtime type of Value; a
        /// PropertyCommand&lt;object&gt; holding a string returns object.
        /// </summary>
        public Type Type
        {
            get
            {
                return typeof(T);
            }
        }
        
        public string PropertyName
        {
            get
            {
                return this.propertyName;
            }
        }
        
        public T Value
        {
            get
            {
                return this.value;
            }
        }
    }
}
