using System.Windows;
using Galrinia.UI;
using Microsoft.Phone.Info;

namespace Galrinia.Download
{
}
