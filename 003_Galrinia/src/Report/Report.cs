/*
 * Declares log kinds and a callback for a determined network type. In the UI namespace it declares
 * internal enums naming three buffering cases and three page kinds.
 */
using System.IO.IsolatedStorage;
using System.Runtime.Serialization.Json;
using Galrinia.Utilities;
using Microsoft.Phone.Info;

namespace Galrinia.Report
{
    public enum LogType { ub, crash }

    public delegate void NetworkTypeDetermined(object sender, NetworkTypeDeterminedArgs args);

}

namespace Galrinia.UI
{
    internal enum BufferingType
    {
        FIRSTBUFFERING,
        DRAGBUFFERING,
        STUCKBUFFERING
    }

    internal enum PageType {
        NewPage,
        HistoryPage,
        WakeupPage
    }
}
