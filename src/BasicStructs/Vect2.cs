namespace BasicStructs
{
    /// <summary>
    /// A two-dimensional vector.
    /// </summary>
    public struct Vect2
    {
        /// <summary>
        /// The x-dimension.
        /// </summary>
        public double x;

        /// <summary>
        /// The y-dimension.
        /// </summary>
        public double y;

        /// <summary>
        /// 2D Vector constructor.
        /// </summary>
        /// <param name="ix">X</param>
        /// <param name="iy">Y</param>
        public Vect2(double ix, double iy)
        {
            x = ix;
            y = iy;
        }

        /// <summary>
        /// Checks for equality of two Vect2s.
        /// </summary>
        public static bool operator ==(Vect2 a, Vect2 b)
        {
            // Exact floating-point comparison; values differing only by rounding compare unequal.
            return (a.x == b.x) && (a.y == b.y);
        }
        public static bool operator !=(Vect2 a, Vect2 b)
        {
            return (a.x != b.x) || (a.y != b.y);
        }

        /// <summary>
        /// Dividing by zero gives infinities or NaN per component rather than throwing, and a NaN
        /// vector is never equal to itself.
        /// </summary>
        public static Vect2 operator /(Vect2 a, double b)
        {
            return new Vect2(a.x / b, a.y / b);
        }
    }
}
