using System;

namespace GaltaVan.Util.StdMath.MinPack
{
	public class lmpar
	{
		private static double zero = 0.0;
		private static double p1 = 0.1;
		private static double p001 = 0.001;
		/// <summary>
		/// Machine precision and smallest usable magnitude used to keep the bounds away from zero.
		/// </summary>
		private static double MACHEP = 1.2e-16;
		private static double DWARF = 1.0e-38;

		/// <summary>
		/// Levenberg-Marquardt parameter search. r is the upper triangular factor stored
		/// column-major with leading dimension ldr, and par is a one-element array used as an
		/// in/out value.
		/// </summary>
		public static void  Lmpar(int n, double[] r, int ldr, int[] ipvt, double[] diag, double[] qtb, double delta, double[] par, double[] x, double[] sdiag, double[] wa1, double[] wa2)
		{
			//     **********

			int i__;
			int j;
			int k;
			int ij;
			int jj;
			int jm1;
			int jp1;
			int l,nsing;
			double parc;
			double parl;
			double paru;
			double sum;
			int iter;
			double temp;
			double dxnorm;
			double fp;
			double gnorm;

			nsing = n;
			jj = 0;

			//     compute and store in x the gauss-newton direction. if the
			//     jacobian is rank-deficient, obtain a least squares solution.

			for (j = 0; j < n; j++)
			{
				wa1[j] = qtb[j];
				// The first zero diagonal of r fixes the rank nsing; from there on, components are
				// zeroed to give a least-squares solution.
				if (r[jj] == zero && nsing == n)
				{
					nsing = j;
				}
				if (nsing < n)
				{
					wa1[j] = zero;
				}
				jj = jj + ldr + 1;
			}

			if (nsing >= 1)
			{
				for (k = 0; k < nsing; k++)
				{

					// Back substitution runs from the last nonsingular column upward.
					j = nsing - k - 1;
					wa1[j] = wa1[j] / r[j + ldr * j];
					temp = wa1[j];
					jm1 = j - 1;

					if (jm1 >= 0)
					{
						ij = ldr * j;
						for (i__ = 0; i__ <= jm1; i__++)
						{
							wa1[i__] -= r[ij] * temp;
							ij += 1;
						}
					}
				}
			}

			for (j = 0; j < n; j++)
			{
				l = ipvt[j];
				// Undoes the column pivoting of the QR factorization.
				x[l] = wa1[j];
			}

			//     initialize the iteration counter.
			//     evaluate the function at the origin, and test
			//     for acceptance of the gauss-newton direction.

			iter = 0;
			for (j = 0; j < n; j++)
			{
				wa2[j] = diag[j] * x[j];
			}
			dxnorm = enorm.Enorm(n, wa2);

			fp = dxnorm - delta;

			// Accepts the Gauss-Newton step when the scaled step is within 10% above delta; par
			// then ends as zero.
			if (fp > p1*delta)
			{

				//     if the jacobian is not rank deficient, the newton
				//     step provides a lower bound, parl, for the zero of
				//     the function. otherwise set this bound to zero.

				parl = zero;
				if (nsing >= n)
				{
					for (j = 0; j < n; j++)
					{
						l = ipvt[j];
						wa1[j] = diag[l]*(wa2[l]/dxnorm);
					}

					jj = 0;

					for (j = 0; j < n; j++)
					{
						sum = zero;
						jm1 = j-1;
						if (jm1 >= 0)
						{
							k = jj;
							for (i__ = 0; i__ <= jm1; i__++)
							{
								sum += r[k] * wa1[i__];
								k += 1;
							}
						}
						wa1[j] = (wa1[j] - sum)/r[j + ldr * j];
						jj = jj + ldr;
					}


					temp = enorm.Enorm(n, wa1);
					// A Newton step on phi(par) = ||D x|| - delta taken from par = 0; this gives a
					// lower bound only at full rank.
					parl = fp/delta/temp/temp;


				}

				//     calculate an upper bound, paru, for the zero of the function.
				jj = 0;

				for (j = 0; j < n; j++)
				{
					sum = zero;

					k = jj;
					for (i__ = 0; i__ <= j; i__++)
					{
						sum += r[k] * qtb[i__];
						k += 1;
					}
					l = ipvt[j];
					wa1[j] = sum/diag[l];
					jj = jj + ldr;
				}

				gnorm = enorm.Enorm(n, wa1);
				paru = gnorm/delta;
				if (paru == zero) {
					// Keeps paru positive, so that the search interval is never empty.
					paru = DWARF / Math.Min(delta, p1);
				}

				//     if the input par lies outside of the interval (parl,paru),
				//     set par to the closer endpoint.

				par[0] = Math.Max(par[0], parl);
				par[0] = Math.Min(par[0], paru);
				if (par[0] == zero)
				{
					// Starting value when the clamp leaves zero.
					par[0] = gnorm/dxnorm;
				}

				//     beginning of an iteration.
				while (true)
				{
					iter++;
					//        evaluate the function at the current value of par.

					if (par[0] == zero)
					{
						par[0] = Math.Max(DWARF, p001 * paru);
					}

					temp = Math.Sqrt(par[0]);

					for (j = 0; j < n; j++)
					{
						wa1[j] = temp*diag[j];
					}

					qrsolv.Qrsolv(n, r, ldr, ipvt, wa1, qtb, x, sdiag, wa2);

					for (j = 0; j < n; j++)
					{
						wa2[j] = diag[j] * x[j];
					}

					dxnorm = enorm.Enorm(n, wa2);

					temp = fp;
					fp = dxnorm - delta;

					// Stops when within 10% of delta, when the step shrinks below delta with parl
					// zero, or after 10 iterations.
					if (Math.Abs(fp) <= p1*delta || parl == zero && fp <= temp && temp < zero || iter == 10)
					{
						break;
					}
					//        compute the newton correction.
					for (j = 0; j < n; j++)
					{
						l = ipvt[j];
						wa1[j] = diag[l]*(wa2[l]/dxnorm);
					}

					jj = 0;

					for (j = 0; j < n; j++)
					{
						wa1[j] = wa1[j]/sdiag[j];
						temp = wa1[j];
						jp1 = j+1;
						if (jp1 < n)
						{
							k = jp1 + jj;
							for (i__ = jp1; i__ < n; i__++)
							{
								wa1[i__] -= r[k] * temp;
								k += 1;
							}
						}
						jj = jj + ldr;
					}

					temp = enorm.Enorm(n, wa1);
					parc = fp/delta/temp/temp;

					//        depending on the sign of the function, update parl or paru.
					if (fp > zero)
					{
						parl = Math.Max(parl, par[0]);
					}
					if (fp < zero)
					{
						paru = Math.Min(paru, par[0]);
					}
					//        compute an improved estimate for par.

					par[0] = Math.Max(parl, par[0] + parc);
				}
				// End of an iteration.
			}
			// No iteration was run, so the Gauss-Newton step was accepted with par zero.
			if (iter==0) par[0] = zero;
		} // End of lmpar
	} // End of class
}
