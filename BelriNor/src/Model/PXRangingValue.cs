/*
 * Declares an empty class with no state and only a parameterless constructor.
 */
using OxyPlot;
using System.Windows;

namespace BelriNor.Model
{
    public class PXRangingValue
    {
        public PXRangingValue()
        {
        }
    }
}
