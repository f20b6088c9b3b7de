/*
 * Minimizes the sum of squares of m residuals over n variables. Each outer pass builds a
 * difference Jacobian with fdjac2, factors it with qrfac and forms qtf. The inner loop takes lmpar
 * steps within the bound delta, evaluates them through fcn, and tunes delta and par by comparing
 * actual with predicted reduction. Results come back in x, fvec, info and nfev.
 */
using System;

namespace GaltaVan.Util.StdMath.MinPack {
	public class lmdif {
		private const double MACHEP = 2.220446049250313e-16;

		public static void Lmdif(int m, int n, double[] x, double[] fvec, double ftol, double xtol, double gtol, int maxfev, double epsfcn, double[] diag, int mode, double factor, int nprint, int[] info, int[] nfev, double[] fjac, int ldfjac, int[] ipvt, double[] qtf, double[] wa1, double[] wa2, double[] wa3, double[] wa4, fcn function) {
			int i, iter, j, k, l, pj;
			double actred, delta = 0.0, dirder, fnorm, fnorm1, gnorm, par, pnorm, prered, ratio, sum, temp, temp1, temp2, xnorm = 0.0;
			// One-element arrays let callees write iflag and par back.
			int[] iflag = new int[1];
			double[] PAR = new double[1];
			bool valid = true;
			bool stop = false;

			info[0] = 0;
			iflag[0] = 0;
			nfev[0] = 0;
			// Invalid input leaves info at 0. It needs n > 0, m ≥ n, ldfjac ≥ m, non-negative
			// tolerances, positive maxfev and factor, and positive diag in mode 2.
			if (n <= 0 || m < n || ldfjac < m || ftol < zero || xtol < zero || gtol < zero || maxfev <= 0 || factor <= zero) valid = false;
			if (valid && mode == 2) {
				for (j = 0; j < n; j++) {
					if (diag[j] <= 0) {
						valid = false;
						break;
					}
				}
			}
			if (valid) {
				iflag[0] = 1;
				// The callback may set iflag negative to abort, and that value later goes into
				// info.
				function.fcn(m, n, x, fvec, iflag);
				nfev[0] = 1;
				if (iflag[0] >= 0) {
					fnorm = enorm.Enorm(m, fvec);
					par = zero;
					iter = 1;
					for (; ; ) {
						iflag[0] = 2;
						fdjac2.Fdjac2(m, n, x, fvec, fjac, ldfjac, iflag, epsfcn, wa4, function); 
						nfev[0] += n;
						if (iflag[0] < 0) break;
						if (nprint > 0) {
							iflag[0] = 0;
							// With nprint 3, fcn is called with iflag 0 on iterations 1, 4, 7 and
							// so on.
							if (((iter -1 ) % nprint) == 0) {
								function.fcn(m, n, x, fvec, iflag);
								if (iflag[0] < 0) {
									break;
								}
							}
						}
						qrfac.Qrfac(m, n, fjac, ldfjac, 1, ipvt, n, wa1, wa2, wa3);
						// On the first iteration only, outside mode 2, diag takes the column norms
						// in wa2, with zeros replaced by 1. Delta starts at factor·‖diag·x‖, or at
						// factor if that norm is 0.
						if (iter == 1) {
							if (mode != 2) {
								for (j = 0; j < n; j++) {							
									diag[j] = wa2[j];
									if (wa2[j] == zero) diag[j] = one;
								}
							}
							for (j = 0; j < n; j++) wa3[j] = diag[j] * x[j];
							xnorm = enorm.Enorm(n, wa3);
							delta = factor*xnorm;
							if (delta == zero) delta = factor;
							}
						// Transforms fvec by each stored column of fjac, keeps the first n results
						// in qtf and puts wa1 on fjac's diagonal.
						for (i = 0; i < m; i++) wa4[i] = fvec[i];
						j = 0; 
						for (pj = 0; pj < n; pj++) {
							temp = fjac[j];
							if (temp != zero) {
								sum = zero;
								l = j;
								for (i = pj; i < m; i++) {
									sum = sum + fjac[l] * wa4[i];
									l = l + 1;
								}
								temp1 = -sum / temp;
								l = j;
								for (i = pj; i < m; i++) {
									wa4[i] = wa4[i] + fjac[l] * temp1;
									l = l + 1;
								}
							}
							fjac[j] = wa1[pj];
							j += m + 1;
							qtf[pj] = wa4[pj];
						}
						// gnorm is the largest |(R column · qtf)/fnorm| over nonzero column norms.
						// It stays 0 when fnorm is 0, which gives info 4.
						gnorm = zero;
						if (fnorm != zero) {
							j = 0;
							for (pj = 0; pj < n; pj++) {
								k = ipvt[pj];
								if (wa2[k] != zero) {
									sum = zero;
									l = j;
									for (i = 0; i <= pj; i++) {
										sum = sum + fjac[l] * (qtf[i] / fnorm);
										l = l + 1;
									}
									gnorm = Math.Max(gnorm, Math.Abs(sum / wa2[k]));
								}
								j = j + m;
							}
						}
						if (gnorm <= gtol) info[0] = 4;
						if (info[0] != 0) break;
						if (mode != 2) {
							for (j = 0; j < n; j++)
								diag[j] = Math.Max(diag[j], wa2[j]);
						}
						// Repeats trial steps until one reaches ratio ≥ 1e-4 or a stop code is
						// set.
						do {

							PAR[0] = par;
							lmpar.Lmpar(n, fjac, ldfjac, ipvt, diag, qtf, delta, PAR, wa1, wa2, wa3, wa4);
							par = PAR[0];
							for (j = 0; j < n; j++) {
								wa1[j] = -wa1[j];
								wa2[j] = x[j] + wa1[j];
								wa3[j] = diag[j] * wa1[j];
							} 
							pnorm = enorm.Enorm(n, wa3);
							if (iter == 1) delta = Math.Min(delta, pnorm);
							iflag[0] = 1;
							function.fcn(m, n, wa2, wa4, iflag);
							nfev[0]++;
							if (iflag[0] < 0) {
								stop = true;
								break;
							}
							fnorm1 = enorm.Enorm(m, wa4);
							actred = -one;
							// actred stays -1 unless fnorm1 < 10·fnorm. With fnorm 2 and fnorm1 1
							// it is 1 - 0.25 = 0.75.
							if (p1*fnorm1 < fnorm) {
								temp = fnorm1 / fnorm; 
								actred = one - temp * temp;
							}
							j = 0;
							for (pj = 0; pj < n; pj++) {
								wa3[pj] = zero;
								l = ipvt[pj];
								temp = wa1[l];
								int li = j;
								for (i = 0; i <= pj; i++) {
									wa3[i] = wa3[i] + fjac[li] * temp;
									li = li + 1;
								}
								j = j + m;
							}
							temp1 = enorm.Enorm(n, wa3) / fnorm; 
							temp2 = Math.Sqrt(par) * pnorm / fnorm;
							// Dividing by p5 doubles the par term, so prered = temp1² + 2·temp2².
							prered = temp1 * temp1 + temp2 * temp2 / p5;
							dirder = -(temp1 * temp1 + temp2 * temp2);
							ratio = zero;
							if (prered != zero) ratio = actred / prered;
							// Poor agreement cuts delta by temp, at least 0.1, and raises par. A
							// ratio ≥ 0.75, or par of 0, sets delta to 2·pnorm and halves par.
							if (ratio <= p25) {
								if (actred >= zero) {
									temp = p5;
								} else {
									temp = p5 * dirder / (dirder + p5 * actred);
								}
								if (p1 * fnorm1 >= fnorm || temp < p1) temp = p1;
								delta = temp * Math.Min(delta, pnorm / p1);
								par = par / temp;
							} else if (par == zero || ratio >= p75) {
								delta = pnorm / p5;
								par = p5 * par;
							}
							// Only a step with ratio ≥ 1e-4 replaces x and fvec and advances iter.
							if (ratio >= p0001) {
								for (j = 0; j < n; j++) {
									x[j] = wa2[j];
									wa2[j] = diag[j] * x[j];
								}
								for (i = 0; i < m; i++) fvec[i] = wa4[i];
								xnorm = enorm.Enorm(n, wa2);
								fnorm = fnorm1;
								iter++;
							}
							// Codes 1, 2 and 3 mean that ftol, xtol, or both were met.
							if (Math.Abs(actred) <= ftol
								&& prered <= ftol
								&& p5 * ratio <= one)  info[0] = 1;
							if (delta <= xtol * xnorm) info[0] = 2;
							if (Math.Abs(actred) <= ftol
								&& prered <= ftol
								&& p5 * ratio <= one
								&& info[0] == 2) info[0] = 3;
							if (info[0] != 0) {
								stop = true;
								break;
							}
							// Codes 5 to 8 report the evaluation limit or tolerances too small for
							// MACHEP precision.
							if (nfev[0] >= maxfev) info[0] = 5;
							if (Math.Abs(actred) <= MACHEP
								&& prered <= MACHEP
								&& p5 * ratio <= one) info[0] = 6;
							if (delta <= MACHEP * xnorm) info[0] = 7;
							if (gnorm <= MACHEP) info[0] = 8;
							if (info[0] != 0) {
								stop = true;
								break;
							}
						} while (ratio < p0001);
						if (stop) break;
					}
				}
			}
			// A negative iflag overrides info. When nprint > 0, fcn gets one last call with iflag
			// 0.
			if (iflag[0] < 0) info[0] = iflag[0];
			iflag[0] = 0;
			if (nprint > 0) function.fcn(m, n, x, fvec, iflag);
			
		}
		private static double one = 1.0;
		private static double p1 = 1.0e-1;
		private static double p5 = 5.0e-1;
		private static double p25 = 2.5e-1;
		private static double p75 = 7.5e-1;
		private static double p0001 = 1.0e-4;
		private static double zero = 0.0;
	}
}
