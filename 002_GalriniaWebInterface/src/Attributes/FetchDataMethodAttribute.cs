using System;

namespace Galrinia.WebInterface.Attributes
{
    /// <summary>
    /// Operational contract which fetchs data from specified url and returns string result.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class FetchDataMethodAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FetchDataMethodAttribute"/> class.
        /// </summary>
        public FetchDataMethodAttribute()
        {
        }
    }
}
