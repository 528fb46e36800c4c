using System.Windows;
using Galrinia.Extnensions;
using Galrinia.Log;
using Galrinia.Storage;
using Galrinia.AccessLib;
using Galrinia.UI;
using Microsoft.Phone.Info;
using Galrinia.Phone.Player.Settings;

namespace Galrinia.Download
{
}
