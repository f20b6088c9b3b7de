using System;

namespace GaltaVan.Util.StdMath.MinPack
{
  /// <summary>
  /// QR factorization with optional column pivoting.
  /// </summary>
  public class qrfac
  {
    private static double  zero = 0.0;
    private static double  one = 1.0;
    private static double  p05 = 0.05;
    const double  MACHEP = 1.2e-16; /* IEEE double machine precision */

    /// <summary>
    /// a is column-major with columns m apart: element (i,j) is a[i + m*j], zero-based. a is
    /// overwritten, and ipvt receives zero-based column indices.
    /// </summary>
    public static void Qrfac(
      int     /*$in*/  m,
      int     /*$in*/  n,
      double[]  a,
      int     /*$in*/  lda,
      int     /*$in*/  pivot,
      int[]  ipvt,
      int     /*$in*/  lipvt,
      double[]  rdiag,
      double[]  acnorm,
      double[]  wa
      )
    {
      int aj;
      int  ij;
      int  i, j, k, kmax, minmn;
      double  ajnorm;
      int  jp1;
      double  sum;
      double  temp;

/*     **********
       subroutine qrfac
       this subroutine uses householder transformations with column
       pivoting (optional) to compute a qr factorization of the
       m by n matrix a. that is, qrfac determines an orthogonal
       matrix q, a permutation matrix p, and an upper trapezoidal
       matrix r with diagonal elements of nonincreasing magnitude,
       such that a*p = q*r. the householder transformation for
       column k, k = 1,2,...,min(m,n), is of the form
       i - (1/u(k))*u*trans(u)
       where u has zeros in the first k-1 positions. the form of
       this transformation and the method of pivoting first
       appeared in the corresponding linpack subroutine.
       the subroutine statement is
       subroutine qrfac(m,n,a,lda,pivot,ipvt,lipvt,rdiag,acnorm,wa)
       where
       m is a positive integer input variable set to the number
         of rows of a.
       n is a positive integer input variable set to the number
         of columns of a.
       a is an m by n array. on input a contains the matrix for
         which the qr factorization is to be computed. on output
         the strict upper trapezoidal part of a contains the
         strict upper trapezoidal part of r, and the lower
         trapezoidal part of a contains a factored form of q
         (the non-trivial elements of the u vectors described
         above).
       lda is a positive integer input variable not less than m
         which specifies the leading dimension of the array a.
       pivot is a logical input variable. if pivot is set true,
         then column pivoting is enforced. if pivot is set false,
         then no column pivoting is done.
       ipvt is an integer output array of length lipvt. ipvt
         defines the permutation matrix p such that a*p = q*r.
         column j of p is column ipvt(j) of the identity matrix.
         if pivot is false, ipvt is not referenced.
       lipvt is a positive integer input variable. if pivot is false,
         then lipvt may be as small as 1. if pivot is true, then
         lipvt must be at least n.
       rdiag is an output array of length n which contains the
         diagonal elements of r.
       acnorm is an output array of length n which contains the
         norms of the corresponding columns of the input matrix a.
         If this information is not needed, then acnorm can coincide
         with rdiag.
       wa is a work array of length n. If pivot is false, then wa
         can coincide with rdiag.
*/

      ajnorm = 0.0;

      /* compute the initial column norms and initialize several arrays. */
      aj=0;
      ij = 0;
      // acnorm keeps the original column norms, rdiag the running norms of the unreduced rows, and
      // wa the norm at the last full recompute.
      for (j = 0; j < n; ++j) {
        acnorm[j] = enorm.Enorm(m, a, aj);
        rdiag[j] = acnorm[j];
        wa[j] = rdiag[j];

        // Any nonzero pivot value enables pivoting.
        if (pivot != 0) {
          ipvt[j] = j;
        }
        aj += m;
      }
      /* reduce a to r with householder transformations.  */
      minmn =  Math.Min(m, n);
      for (j = 0; j < minmn; ++j) {

        /* bring the column of largest norm into the pivot position. */
        if (pivot != 0) {
          kmax = j;
          for (k = j; k < n; ++k) {
            // The strict comparison keeps the leftmost column when norms tie.
            if (rdiag[k] > rdiag[kmax]) {
              kmax = k;
            }
          }
          if (kmax != j) {
            aj = m * j;
            ij = m * kmax;
            for (i = 0; i < m; ++i) {
              temp = a[aj];
              a[aj] = a[ij];
              a[ij] = temp;
              ++aj;
              ++ij;
            }
            // Only kmax receives j's values; rdiag[j] is overwritten below and wa[j] is not read
            // again.
            rdiag[kmax] = rdiag[j];
            wa[kmax] = wa[j];
            k = ipvt[j];
            ipvt[j] = ipvt[kmax];
            ipvt[kmax] = k;
          }
        }

        /* compute the householder transformation to reduce the j-th column
           of a to a multiple of the j-th unit vector.
        */
        ij = j + m * j;
        ajnorm = enorm.Enorm(m - j, a, ij);
        // A zero subcolumn gets no transformation, and its R diagonal becomes zero.
        if (ajnorm != zero) {
          // Giving ajnorm the sign of the diagonal entry makes the addition of one below grow its
          // magnitude, avoiding cancellation.
          if (a[ij] < zero) {
            ajnorm = -ajnorm;
          }
          aj = ij;
          for (i = j; i < m; ++i) {
            a[aj] /= ajnorm;
            ++aj;
          }
          a[ij] += one;

          /*  apply the transformation to the remaining columns and update the norms. */
          jp1 = j + 1;
          if (jp1 < n) {
            for (k = jp1; k < n; ++k) {
              sum = zero;
              aj = j + m * k;
              ij = j + m * j;
              for (i = j; i < m; ++i) {
                sum += a[ij] * a[aj] ;
                ++aj;
                ++ij;
              }
              // After the addition of one, the diagonal entry is at least 1, so this division
              // cannot be by zero.
              temp = sum / a[j + m * j];
              aj = j + m * k;
              ij = j + m * j;
              for (i = j; i < m; ++i) {
                a[aj] -= temp * a[ij];
                ++aj;
                ++ij;
              }
	            if (pivot != 0 && rdiag[k] != zero) {
	              temp = a[j + m * k] / rdiag[k];
	              // Clamping at zero keeps rounding error from passing a negative number to Sqrt.
	              temp = Math.Max(zero, one - temp * temp);
	              rdiag[k] *= Math.Sqrt(temp);
	              temp = rdiag[k] / wa[k];
	              // When the updated norm falls below about 4.9e-8 of wa (0.05*t*t <= 1.2e-16),
	              // the update has lost accuracy, so the norm of rows j+1..m-1 is recomputed.
	              if (p05 * temp * temp <= MACHEP) {
	                rdiag[k] = enorm.Enorm(m - j - 1, a, jp1 + m * k);
	                wa[k] = rdiag[k];
	              }

	            } /* if at*/
            } /* for */
          } /* if */
        } /* if !=zero */
        // The R diagonal element has the opposite sign to the scaled Householder vector's norm.
        rdiag[j] = -ajnorm;
      } /* for j=0 to minmn */
    }  /* qrfac */
  } //class qrfac
}
