/*
 * A two-dimensional coordinate whose X and Y are fixed by the constructor.
 */
namespace CustomForms.Core.Abstractions
{
    public class Point
    {
        public double X { get; private set; }
        public double Y { get; private set; }

        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
}
