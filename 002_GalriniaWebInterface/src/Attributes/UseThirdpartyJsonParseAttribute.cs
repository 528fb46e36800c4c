using System;

namespace Galrinia.WebInterface.Attributes
{
    /// <summary>
    /// Operational contract which follows specified behavior in parse.
    /// </summary>
    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class)]
    public class UseThirdpartyJsonParseAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UseThirdpartyJsonParseAttribute"/> class.
        /// </summary>
        public UseThirdpartyJsonParseAttribute()
        {
        }
    }
}
