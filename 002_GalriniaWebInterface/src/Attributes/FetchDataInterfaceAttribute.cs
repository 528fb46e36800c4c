using System;

namespace Galrinia.WebInterface.Attributes
{
    /// <summary>
    /// Marks an interface whose methods fetch data.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface)]
    public class FetchDataInterfaceAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FetchDataInterfaceAttribute"/> class.
        /// </summary>
        public FetchDataInterfaceAttribute()
        {
        }
    }
}
