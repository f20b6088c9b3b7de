using System;

namespace GaltaVan.Util.StdMath.MinPack
{
	/// <summary>
	/// Estimates the m by n Jacobian by forward differences; fjac is filled column by column, m
	/// values per variable.
	/// </summary>
	public class fdjac2
	{
		private const double MACHEP = 1.2e-16;
		private static double zero;

		public static void Fdjac2(int m, int n, double[] x, double[] fvec, double[] fjac, int ldfjac, int[] iflag, double epsfcn, double[] wa, fcn function)
		{
			int i, j, ij;    /* iterator variables */
			double h;
			double temp, xj;
			double delta;

			// The step is taken from the larger of epsfcn and machine precision; with epsfcn 1e-8
			// the relative step is 1e-4.
			temp = System.Math.Max(epsfcn,MACHEP);
			double eps = System.Math.Sqrt(temp);
			ij=0;

			/* perturb each variable in turn       */
			/* use current x[j] as base and fvec to compute finite difference */
			for (j=0; j<n; j++)
			{
				temp=x[j];
				h=eps * System.Math.Abs(temp);
				// A variable at zero would give no step, so the absolute step eps is used instead.
				if(h==zero) h=eps;

				x[j]=temp+h;
				function.fcn(m, n, x, wa, iflag); // perturb j th variable 
				// A negative flag from the function stops early, leaving x[j] perturbed and fjac
				// partly filled.
				if(iflag[0]<0) 
					return;

					// Restores x[j] before the next variable, so each column sees only one change.
					x[j]=temp;

				for (i=0; i<m; ij++, i++)
				{
					/* now form a column of fjac */
					fjac[ij] = (wa[i]-fvec[i])/h;
				}
			}
		}
	}
}
