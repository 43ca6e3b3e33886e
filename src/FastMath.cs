	/// <summary>
	/// Provides two square roots, and both return 0 for 0. The int version runs Newton's iteration
	/// with integer division until the estimate stops shrinking, which gives the floor: for 10 it
	/// goes 6, 3, 3 and returns 3. The float version approximates the root by halving the IEEE 754
	/// exponent in the raw bits, reached through an overlapping int field.
	/// </summary>
	public class  FastMath {
	    public static int Sqrt(int num) {
			if (num == 0) { return 0; }
			int n = (num / 2) + 1; 
			int n1 = (n + (num / n)) / 2;
			while(n1 < n) {
				n = n1;
				n1 = (n + (num / n)) / 2;
			}
			return n;
		}
	
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
		struct FloatIntUnion {
	        [System.Runtime.InteropServices.FieldOffset(0)]
	        public float f;

	        [System.Runtime.InteropServices.FieldOffset(0)]
	        public int tmp;
	    }

		public static float Sqrt(float z) {
			if (z == 0) {
				return 0;
			}

			FloatIntUnion u;
			u.tmp = 0;
			u.f = z;
			u.tmp -= 1 << 23; /* Subtract 2^m. */
			u.tmp >>= 1; /* Divide by 2. */
			u.tmp += 1 << 29; /* Add ((b + 1) / 2) * 2^m. */

			return u.f;
		}
}
