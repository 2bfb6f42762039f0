/*
 * A small, fast pseudo-random source shared by the whole game (xorshift128), seeded from the clock.
 */
using System;

public class FastRandom {
	static FastRandom instance;
	public static FastRandom Instance {
		get {
			if (instance == null) {
				instance = new FastRandom(Environment.TickCount);
			}
			return instance;
		}
	}

	uint x, y, z, w;

	public FastRandom(int seed) {
		x = (uint)seed * 1431655781u + 1;
		y = 842502087u;
		z = 3579807591u;
		w = 273326509u;
	}

	uint NextUInt() {
		uint t = x ^ (x << 11);
		x = y; y = z; z = w;
		w = w ^ (w >> 19) ^ t ^ (t >> 8);
		return w;
	}

	/// <summary>A number in [0, 1).</summary>
	public double NextDouble() {
		return NextUInt() * (1.0 / 4294967296.0);
	}

	/// <summary>lower &lt;= n &lt;= upper.</summary>
	public int Next(int lower, int upper) {
		return lower + (int)(NextDouble() * ((long)upper - lower + 1));
	}
}
