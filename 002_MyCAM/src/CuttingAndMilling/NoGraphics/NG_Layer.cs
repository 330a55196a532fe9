/*
 * Holds one layer's depth, distance and steps as plain settable values; NG_Manager copies them to
 * and from C_Layer in the same order.
 */
using MyCAM.Classes;
using ElvoVan.Common.UI;

namespace MyCAM.CuttingAndMilling.NoGraphics
{
    public class NG_Layer
    {
        public NG_Layer() { }
        public NG_Layer(double depth, double distance, double steps)
        {
            this.Depth = depth;
            this.Distance = distance;
            this.Steps = steps;
        }

        public double Depth { get; set; }
        public double Distance { get; set; }
        public double Steps { get; set; }
    }
}
