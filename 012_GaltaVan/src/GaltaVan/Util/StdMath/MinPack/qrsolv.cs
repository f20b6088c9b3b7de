using System;

namespace GaltaVan.Util.StdMath.MinPack
{
	public class qrsolv
	{
		public qrsolv()
		{
		}

		private static double zero = 0.0;
		private static double p25 = 0.25;
		private static double p5 = 0.5;

		/// <summary>
		/// given an m by n matrix a, an n by n diagonal matrix d,
		/// and an m-vector b, the problem is to determine an x which
		/// solves the system
		///
		/// a*x = b ,  d*x = 0 ,
		///
		/// in the least squares sense.
		///
		/// this subroutine completes the solution of the problem
		/// if it is provided with the necessary information from the
		/// qr factorization, with column pivoting, of a. that is, if
		/// a*p = q*r, where p is a permutation matrix, q has orthogonal
		/// columns, and r is an upper triangular matrix with diagonal
		/// elements of nonincreasing magnitude, then qrsolv expects
		/// the full upper triangle of r, the permutation matrix p,
		/// and the first n components of (q transpose)*b. the system
		/// a*x = b, d*x = 0, is then equivalent to
		///
		/// t       t       
		/// r*z = q *b ,  p *d*p*z = 0 , 
		///
		/// where x = p*z. if this system does not have full rank,
		/// then a least squares solution is obtained. on output qrsolv
		/// also provides an upper triangular matrix s such that
		///
		/// t     t          t
		/// p *(a *a + d*d)*p = s *s .
		///
		/// s is computed within qrsolv and may be of separate interest.
		/// </summary>
		public static void Qrsolv(int n, double[] r, int ldr, int[] ipvt, double[] diag, 
			double[] qtb, double[] x, double[] sdiag, double[] wa)
		{
			// r is column-major with leading dimension ldr: element (i, j) is at i + ldr*j.
			int i, j, k, l;

			/* copy r and (q transpose)*b to preserve input and initialize s. */
			/* in particular, save the diagonal elements of r in x. */
			int diagIndex = 0;
			for (j = 0; j < n; ++j) {
				k = diagIndex;
				l = diagIndex;
				// Copies column j below the diagonal into row j to the right of it, so the full
				// upper triangle survives while the lower part holds s.
				for (i = j; i < n; ++i) {
					r[k] = r[l];
					++k;
					l += ldr;
				}
				x[j] = r[diagIndex];
				wa[j] = qtb[j];
				// Advances to the next diagonal element, e.g. ldr = 4 steps 0, 5, 10.
				diagIndex += ldr + 1;
			}

			/* eliminate the diagonal matrix d using a givens rotation. */
			for (j = 0; j < n; ++j) {

				/* prepare the row of d to be eliminated, locating the diagonal */
				/* element using p from the qr factorization. */
				l = ipvt[j];
				// A zero entry of d adds no row, so no rotation is needed for it.
				if (diag[l] != zero) {
					for (i = j; i < n; ++i) {
						sdiag[i] = zero;
					}
					sdiag[j] = diag[l];

					/* the transformations to eliminate the row of d */
					/* modify only a single element of (q transpose)*b */
					/* beyond the first n, which is initially zero. */
					double qtbpj = zero;
					for (i = j; i < n; ++i) {

						/* determine a givens rotation which eliminates the */
						/* appropriate element in the current row of d. */
						if (sdiag[i] != zero) {
							diagIndex = i + ldr * i;
							double cos, sin;

							// The rotation is built from whichever ratio has magnitude at most 1,
							// keeping cotan*cotan or tan*tan from overflowing;
							// 0.5/sqrt(0.25+0.25t^2) equals 1/sqrt(1+t^2).
							if (Math.Abs(r[diagIndex]) < Math.Abs(sdiag[i])) {
								double cotan = r[diagIndex] / sdiag[i];
								sin = p5 / Math.Sqrt(p25 + p25 * cotan * cotan);
								cos = sin * cotan;
							} else {
								double tan = sdiag[i] / r[diagIndex];
								cos = p5 / Math.Sqrt(p25 + p25 * tan * tan);
								sin = cos * tan;
							}

							/* compute the modified diagonal element of r and */
							/* the modified element of ((q transpose)*b,0). */
							r[diagIndex] = cos * r[diagIndex] + sin * sdiag[i];
							double temp = cos * wa[i] + sin * qtbpj;
							qtbpj = -sin * wa[i] + cos * qtbpj;
							wa[i] = temp;

							/* accumulate the tranformation in the row of s. */
							int ip1 = i + 1;
							if (n > ip1) {
								k = diagIndex + 1;
								for (int m = ip1; m < n; ++m) {
									temp = cos * r[k] + sin * sdiag[m];
									sdiag[m] = -sin * r[k] + cos * sdiag[m];
									r[k] = temp;
									++k;
								}
							}
						}
					}
				}

				/* store the diagonal element of s and restore */
				/* the corresponding diagonal element of r. */
				diagIndex = j + ldr * j;
				sdiag[j] = r[diagIndex];
				// The diagonal of r was saved in x at the start and is put back here.
				r[diagIndex] = x[j];
			}

			/*     Solve the triangular system for z.  If the system is */
			/*     singular, then obtain a least squares solution. */

			int nsing = n;
			// From the first zero diagonal of s onward the components are set to zero, giving a
			// least squares solution of the rank-deficient system.
			for (j = 0; j < n; ++j) {
				if (sdiag[j] == zero && nsing == n) {
					nsing = j;
				}
				if (nsing < n) {
					wa[j] = zero;
				}
			}

			if (nsing >= 1) {
				for (k = 0; k < nsing; ++k) {
					// Back substitution from the last nonsingular row upward; row j of s is read
					// from the lower part of r below the diagonal.
					j = nsing - k - 1;
					double sum = zero;
					int jp1 = j + 1;
					if (nsing > jp1) {
						l = jp1 + ldr * j;
						for (i = jp1; i < nsing; ++i) {
							sum += r[l] * wa[i];
							++l;
						}
					}
					wa[j] = (wa[j] - sum) / sdiag[j];
				}
			}

			/* permute the components of z back to components of x. */
			for (j = 0; j < n; ++j) {
				// Undoes the column pivoting: x = p*z.
				l = ipvt[j];
				x[l] = wa[j];
			}
		}
	}
}
