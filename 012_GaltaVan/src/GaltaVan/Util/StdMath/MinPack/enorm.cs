using System;

namespace GaltaVan.Util.StdMath.MinPack {
	
	/// <summary> 
	/// function enorm 
	/// 
	/// given an n-vector x, this function calculates the 
	/// euclidean norm of x. 
	/// 
	/// the euclidean norm is computed by accumulating the sum of 
	/// squares in three different sums. the sums of squares for the 
	/// small and large components are scaled so that no overflows 
	/// occur. non-destructive underflows are permitted. underflows 
	/// and overflows do not occur in the computation of the unscaled 
	/// sum of squares for the intermediate components. 
	/// the definitions of small, intermediate and large components 
	/// depend on two constants, rdwarf and rgiant. the main 
	/// restrictions on these constants are that rdwarf**2 not 
	/// underflow and rgiant**2 not overflow. the constants 
	/// given here are suitable for every known computer. 
	/// 
	/// n is a positive integer input variable. 
	/// 
	/// x is an input array of length n. 
	/// </summary>
	public class enorm {
		public static double Enorm(int n, double[] x, int offset) {
			int i;
			double agiant;
			double s1;
			double s2;
			double xabs;
			double x1max;
			double x3max;
			double ans = zero;
			double temp;
			s1 = zero;
			s2 = zero;
			x1max = zero;
			x3max = zero;
			double nn = n;
			// Dividing rgiant by n keeps a sum of n intermediate squares from overflowing.
			agiant = rgiant / nn;
			for (i = 0; i < n; i++) {
				xabs = Math.Abs(x[i + offset]);
				if (xabs > rdwarf && xabs < agiant) {
					s2 += xabs * xabs; 
				} else if (xabs > rdwarf) {
					if (xabs > x1max) {
						temp = x1max / xabs;
						// Large and small components are summed as (x/max)^2 and rescaled whenever
						// a new maximum appears. For example, 3e20 then 4e20 gives ans 1.5625 with
						// max 4e20, and a result of 5e20.
						ans = one + ans * temp * temp;
						x1max = xabs;
					} else {
						temp = xabs / x1max;
						ans += temp * temp;  
					} 
				} else if (xabs > x3max) {
					temp = x3max / xabs;
					s1 = one + s1 * temp * temp;
					x3max = xabs;
				} else if (xabs != zero) {
					temp = xabs / x3max;
					s1 += temp * temp; 
				}
			}
			// When any large component exists, the small ones are dropped as negligible.
			if (ans != zero) {
				temp = ans + s2 / x1max / x1max;
				ans = x1max * Math.Sqrt(temp);
				return (ans);
			}		
			if (s2 != zero) {
				if (s2 >= x3max)
					temp = s2 * (one + x3max / s2 * (x3max * s1));
				else
					temp = x3max * (s2 / x3max + x3max * s1);
				ans = Math.Sqrt(temp); 
			} else {
				ans = x3max * Math.Sqrt(s1);
			}
			return (ans); 
		}		
		public static double Enorm(int n, double[] x) {
			return Enorm(n,x,0);
		}
		private static double rdwarf = 3.834e-20; 
		private static double rgiant = 1.304e19;
		private static double zero = 0.0;
		private static double one = 1.0;
	}
}
