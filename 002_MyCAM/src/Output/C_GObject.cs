/*
 * Holds plane path points for the output scripts: a line point carries only X and Y, while an arc
 * point also carries I, J, a direction flag and an Arc value. The two static helpers turn a CAD
 * edge into a two-item list: a plain point where the move starts, then the point where it ends.
 */
using cadex;
using System.Collections.Generic;

namespace MyCAM.Output
{
    
    public class C_GObject
    {
        public enum TypeGObject { Line, Arc }

        public C_GObject(double x, double y)
        {
            myType = TypeGObject.Line;

            X = x;
            Y = y;
        }
        public C_GObject(double x, double y, double i, double j, bool isClockWise = true, double arc = 5.0)
        {
            myType = TypeGObject.Arc;

            X = x;
            Y = y;
            I = i;
            J = j;
            IsClockWise = isClockWise;
            Arc = arc;
        }

        public TypeGObject myType { get; set; }
        public bool IsClockWise { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double I { get; set; }
        public double J { get; set; }
        public double Arc { get; set; }

        public static List<C_GObject> LineToGObject(ModelData_Edge Edge)
        {
            double x1 = Edge.StartVertex().Point().X();
            double y1 = Edge.StartVertex().Point().Y();
            double x2 = Edge.EndVertex().Point().X();
            double y2 = Edge.EndVertex().Point().Y();

            return [
                new(x1, y1),
                new(x2, y2),
            ];
        }
        /// <summary>
        /// The list starts at the edge's end vertex, and the arc point lands on its start vertex,
        /// so the arc runs against the edge direction. Arc is always 5.0 here.
        /// </summary>
        public static List<C_GObject> ArcToGObject(ModelData_Edge Edge, double CX, double CY, bool IsClockWise = true)
        {
            double x1 = Edge.EndVertex().Point().X();
            double y1 = Edge.EndVertex().Point().Y();
            double x2 = Edge.StartVertex().Point().X();
            double y2 = Edge.StartVertex().Point().Y();

            return [
                new(x1, y1),
                new(x2, y2, CX, CY, IsClockWise, 5.0),
            ];
        }

    }
}
