/*
 * Marker attribute with no members, allowed only on events, tagging fetch-completion events.
 */
using System;

namespace Galrinia.WebInterface.Attributes
{
    [AttributeUsage(AttributeTargets.Event)]
    public class FetchDataCompleteEventAttribute : Attribute
    {
    }
}
