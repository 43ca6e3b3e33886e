/*
 * Shared helpers for angles, random scatter, hashed noise and timing. Angles are in radians from 0
 * to 2π, with up at 1.5π and down at 0.5π. InputDirection turns key states into such an angle, and
 * GetEightWayDirection sorts an angle into eight sectors. BenchmarkStopwatch keeps its own ring of
 * recent timings and stands apart from the rest.
 */
using System;
using System.Diagnostics;
using System.Drawing;

	/// <summary>
	/// Functions and definitions for use in several contexts in Codename Z
	/// </summary>
	public static class Fn {
		/// <summary>
		/// A single generator used by every call to RandomScatterAngle.
		/// </summary>
		public static Random rnd = new Random();

		public static double PIx75 = Math.PI * 0.75;
		public static double PIx50 = Math.PI * 0.5;
		public static double PIx25 = Math.PI * 0.25;
		public static double PIx12 = Math.PI * 0.125;

		public static double PI = Math.PI;
		public static double PIx125 = Math.PI * 1.25;
		public static double PIx150 = Math.PI * 1.5;
		public static double PIx175 = Math.PI * 1.75;

		public static double PIx2 = Math.PI*2;

		// Input dir
		public static bool InputDirection(ref double rot, bool up, bool down, bool left, bool right) {
			// prevent opposite directions
					if (up && down) {
						up = false;
						down = false;
					}
					if (left && right) {
						left = false;
						right = false;
					}

			// Opposite keys cancel first, so up, down and left together give π. If no key is left,
			// rot keeps its old value and the method returns false.
			if (up || down || left || right) {
				if (up) {
					if (left) {
						rot = PIx125;
					} else if (right) {
						rot = PIx175;
					} else {
						rot = PIx150;
					}
				} else if (down) {
					if (left) {
						rot = PIx75;
					} else if (right) {
						rot = PIx25;
					} else {
						rot = PIx50;
					}
				} else if (left) {
					rot = PI;
				} else if (right) {
					rot = 0;
				}
				return true;
			}
			return false;
		}

		// get direction in eight ways (4cardinal + 4diagonal)
		public static int GetEightWayDirection(double dir) {
			// Rounds to the nearest multiple of π/4 and folds 8 onto 0: 6.2 / 0.785 ≈ 7.9 rounds
			// to 8 and returns 0. Angles from 0 to 2π give results 0 to 7.
			int dir2 = (int)(Math.Round(dir / PIx25));
			return (dir2 == 8 ? 0 : dir2);
		}

		/// <summary>
		/// Adds a uniform offset in [-scatter, scatter) to base_dir.
		/// </summary>
		public static double RandomScatterAngle(double base_dir, double scatter) {
			return base_dir + (rnd.NextDouble() * scatter * 2 - scatter);
		}


		/// <summary>
		/// The acos of x over the length gives 0 to π, and a negative y turns it into 2π minus
		/// that, so (0, -1) gives 3π/2. The y == 0 case is handled first and also covers the zero
		/// vector, which returns 0.
		/// </summary>
		public static double VectorAngle(BasicStructs.Vect2 v) {
			if (v.y == 0) {
				return v.x < 0 ? Math.PI : 0;
			}
			double teta = v.x / Math.Sqrt(v.x*v.x + v.y*v.y);
			return v.y < 0 ? -Math.Acos(teta) + Math.PI * 2 : Math.Acos(teta);
	    }

		public static double VectorAngle(Point v) {
			if (v.Y == 0) {
				return v.X < 0 ? Math.PI : 0;
			}
			double teta = v.X / Math.Sqrt(v.X * v.X + v.Y * v.Y);
			return v.Y < 0 ? -Math.Acos(teta) + Math.PI * 2 : Math.Acos(teta);
		}

		public static double VectorAngle(double x, double y) {
			if (y == 0) {
				return x < 0 ? Math.PI : 0;
			}
			double teta = x / Math.Sqrt(x * x + y * y);
			return y < 0 ? -Math.Acos(teta) + Math.PI * 2 : Math.Acos(teta);
		}

		public static int FastPerlinNoise(double x, double y, int something) {
			int res=256;

			// Converts the coordinates to fixed point with 8 fractional bits: x = 1.5 gives 384,
			// so fracX is 128 and cellX is 1.
			int intX = (int)(x * res);
			int intY = (int)(y * res);

			int fracX = intX & 255;
			int fracY = intY & 255;

			int cellX = intX >> 8;
			int cellY = intY >> 8;

			// Each corner of the cell gets an integer hash of its cell coordinates, and all the
			// arithmetic wraps silently in the default unchecked context.
			int easyseed = (cellY) * (1376312589);
			int easyseed2 = easyseed + (1376312589);

			int intYj = cellX + easyseed;
			int intY1j = intYj + 1;

			int intYj2 = cellX + easyseed2;
			int intY1j2 = intYj2 + 1;

			int ayj = (intYj << 13) ^ intYj;
			int by1j = (intY1j << 13) ^ intY1j;
			int cyj2 = (intYj2 << 13) ^ intYj2;
			int dy1j2 = (intY1j2 << 13) ^ intY1j2;

			int noiseResult1 = (ayj * (ayj * ayj * 15731 + 789221) + (1376312589));
			int noiseResult2 = (by1j * (by1j * by1j * 15731 + 789221) + (1376312589));
			int noiseResult3 = (cyj2 * (cyj2 * cyj2 * 15731 + 789221) + (1376312589));
			int noiseResult4 = (dy1j2 * (dy1j2 * dy1j2 * 15731 + 789221) + (1376312589));

			// The low two bytes of each corner hash give two signed values in -128..127, which are
			// weighted by the half-scale fraction. Hash bits 16..23 add a per-corner offset.
			int farnoise1 = (noiseResult1 & 255) - 128;//255 = tilesize-1
			int farnoise2 = ((noiseResult1 >> 8) & 255) - 128;
			int farnoise3 = (noiseResult2 & 255) - 128;
			int farnoise4 = ((noiseResult2 >> 8) & 255) - 128;
			int farnoise5 = (noiseResult3 & 255) - 128;
			int farnoise6 = ((noiseResult3 >> 8) & 255) - 128;
			int farnoise7 = (noiseResult4 & 255) - 128;
			int farnoise8 = ((noiseResult4 >> 8) & 255) - 128;

			int ss = fracX >> 1;
			int ss2 = fracY >> 1;

			int NoiseWeight1 = 128 - ss;
			int NoiseWeight2 = ss2;
			int NoiseWeight3 = ss;
			int NoiseWeight4 = 128 - ss2;

			int NoiseWeight5 = 128 - ss;
			int NoiseWeight6 = 128 - ss2;

			noiseResult1 = farnoise1 * ss + farnoise2 * ss2 + (1 << 14) + ((noiseResult1 & (255 << 16)) >> 9);
			noiseResult2 = farnoise3 * NoiseWeight1 + farnoise4 * NoiseWeight2 + (1 << 14) + ((noiseResult2 & (255 << 16)) >> 9);
			noiseResult3 = farnoise5 * NoiseWeight3 + farnoise6 * NoiseWeight4 + (1 << 14) + ((noiseResult3 & (255 << 16)) >> 9);
			noiseResult4 = farnoise7 * NoiseWeight5 + farnoise8 * NoiseWeight6 + (1 << 14) + ((noiseResult4 & (255 << 16)) >> 9);

			// Bilinear weights that sum to 256: fracX 128 and fracY 64 give W1 32, W2 96, W3 32
			// and W4 96.
			int W1 = (fracX * fracY) >> 8;
			int W2 = (fracX) - W1;
			int W3 = (fracY) - W1;
			int W4 = 256 - W3 - W2 - W1;

			int smoothNoiseJ1 = noiseResult1 * W4 + noiseResult2 * W2 + noiseResult3 * W3 + noiseResult4 * W1;

			// Drops the 16 fractional bits of the weighted sum.
			return (smoothNoiseJ1) >> 16;
		}
	
		/// <summary>
		/// Keeps the last 32 timings in a ring buffer, and Start and End must bracket each measured
		/// span.
		/// </summary>
		public class BenchmarkStopwatch {
			static private long freq = System.Diagnostics.Stopwatch.Frequency;
			static public long Frequency { get { return freq;} }

			private int buffer_size = 32;
			private Stopwatch stopwatch;
			private long[] times;
			private int times_index;

			public BenchmarkStopwatch() {
				stopwatch = new Stopwatch();
				times = new long[this.buffer_size];
			}

			public void Start() {
				stopwatch.Start();
			}

			public void End () {
				stopwatch.Stop();
				times[times_index] = stopwatch.ElapsedTicks;
				stopwatch.Reset();
				// Moves to the next slot and wraps after 32, so the oldest sample is overwritten.
				times_index = ++times_index % buffer_size;
			}

			public void Reset() {
				stopwatch.Stop();
				times_index = 0;
				for (int i = 0; i < buffer_size; i++) {
					times[i] = 0;
				}
			}

			/// <summary>
			/// Always divides by 32, so slots not yet filled count as zero: a single 3200-tick
			/// sample reads as 100.
			/// </summary>
			public long AvgTicks {
				get {
					long tmp = 0;
					for (int i = 0; i < buffer_size; i++) {
						tmp += times[i];
					}
					tmp /= buffer_size;
					return tmp;
				}
			}

			/// <summary>
			/// Converts the average from ticks to milliseconds using Stopwatch.Frequency and rounds
			/// it to five decimals.
			/// </summary>
			public String AvgMilisecStr {
				get {
					return Math.Round((decimal)(this.AvgTicks) / (decimal)freq * 1000, 5).ToString();
				}
			}
		}
	}
