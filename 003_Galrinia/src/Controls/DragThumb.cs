/*
 * Declares delegate types for a tap notification and for reporting a changed double value.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Galrinia.Controls
{
    public delegate void TapHandler(object sender);
    public delegate void ValueChanged(object sender, double value);
}
