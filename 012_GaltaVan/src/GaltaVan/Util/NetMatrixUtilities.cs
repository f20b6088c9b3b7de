/*
 * Dense linear algebra on double[,] arrays: static copy and multiply helpers, plus instance
 * methods that solve linear systems and invert matrices by Gaussian elimination with partial
 * pivoting, and diagonalize square matrices. Solve and Invert keep the pivot order in the rowPivot
 * buffer and address rows through it instead of swapping them, and both overwrite the matrix
 * passed in. Diagonalize handles sizes up to two itself, passes larger matrices to Mapack, and
 * then calls Invert on a copy of the eigenvector matrix. Instance methods use per-object scratch
 * buffers, so ThreadInstance gives each thread its own object, while LazyInstance is one object
 * shared by all callers.
 */
using System;
using GaltaVan.Diagnostics;

namespace GaltaVan.Util
{
    public class NetMatrixUtilities
    {
        /// <summary>
        /// Used only to record exceptions raised while Diagonalize calls Mapack.
        /// </summary>
        private static readonly IDetailedLogger dbgLogger =
            LoggerManager.GetLogger(typeof(NetMatrixUtilities));

        /// <summary>
        /// A single object created with the class; its scratch buffers are shared by everyone who
        /// calls through it.
        /// </summary>
        public static readonly NetMatrixUtilities LazyInstance = new NetMatrixUtilities();

        /// <summary>
        /// ThreadStatic gives each thread its own copy of this field, starting as null on every
        /// thread, so ThreadInstance creates one object per thread on first use.
        /// </summary>
        [ThreadStatic]
        static NetMatrixUtilities threadInstance;

        public static NetMatrixUtilities ThreadInstance {
            get {
                if (threadInstance == null) threadInstance = new NetMatrixUtilities();
                return threadInstance;
            }
        }


        /// <summary>
        /// Scratch 2x2 product for Diagonalize, allocated on the first 2x2 call and reused
        /// afterwards.
        /// </summary>
        double[,] tmp2x2_1;

        double[] rgtVec = new double[3];
        /// <summary>
        /// Pivot order shared by Solve and Invert: entry i names the physical row that acts as row
        /// i. It starts with 10 entries and grows to size*2+5 when a larger matrix arrives (size 12
        /// gives 29), so repeated calls at the same size do not reallocate.
        /// </summary>
        int[] rowPivot = new int[10];

        /// <summary>
        /// Creates a new instance of NetMatrixUtilities
        /// </summary>
        public NetMatrixUtilities() {
        }
        
        private static double Abs(double _value) {
            return _value >= 0.0 ? _value : -_value;
        }

        /// <summary>
        /// Copies only dst's rows and columns, so src must be at least as large as dst; any extra
        /// src entries are ignored.
        /// </summary>
        public static void Copy(double[,] dst, double[,] src) {
            int rows = dst.GetLength(0);
            int cols = dst.GetLength(1);
            for( int i = 0; i < rows; i++ ) {
                for( int j = 0; j < cols; j++ ) {
                    dst[i, j] = src[i, j];
                }
            }
        }

        /// <summary>
        /// Computes vecOut = matrix*vector; vector needs one entry per column and vecOut one per
        /// row, so a 2x3 matrix takes 3 values in and gives 2 out. vecOut must be a different array
        /// from vector, because it is written while vector is still being read.
        /// </summary>
        public static void Multiply(double[,] matrix, double[] vector, double[] vecOut) {
            int rows = matrix.GetLength(0);
            int cols = matrix.GetLength(1);
            
            if( vector.Length != cols || vecOut.Length != rows ) {
                throw new ArgumentException("Mismatching sizes");
            }

            for( int i = 0; i < rows; i++ ) {
                double val = 0.0;

                for( int j = 0; j < cols; j++ ) {
                    val += matrix[i, j] * vector[j];
                }
                vecOut[i] = val;
            }
        }
        /// <summary>
        /// Solves a system of linear equation matrix*result=rgtVec.
        /// </summary>
        /// <param name="matrix">The left-hand matrix.</param>
        /// <param name="rgtVec">Right-hand side vector; this vector will be modified during the function call.</param>
        /// <param name="result">The argument for which matrix*result match rgtVec.</param>
        /// <returns>true if the solution exist, false otherwise</returns>
        public bool Solve(double[,] matrix, double[] rgtVec, double[] result) {
            // Both matrix and rgtVec are overwritten by the elimination. Example: [[1,2],[3,4]]
            // with right side [5,6] pivots on the 3, reduces row 0 to 2/3 with right side 3, and
            // back substitution gives result [-4, 4.5].
            int size = matrix.GetLength(0);

            if( matrix.GetLength(1) != size ) {
                throw new ArgumentException("Only square matrices currently allowed");
            }

            if( rgtVec.Length != size || result.Length != size ) {
                throw new ArgumentException("Mismatching sizes");
            }

            // Sizes 0 and 1 skip pivoting: the 1x1 system 2x=6 gives 3, and a zero coefficient
            // means there is no solution.
            if( size <= 1 ) {
                if( size == 0 )
                    return true;

                if( matrix[0, 0] == 0 ) return false;   // not good

                result[0] = rgtVec[0] / matrix[0, 0];
                return true;
            }

            if( rowPivot.Length < size ) {
                rowPivot = new int[size * 2 + 5];
            }

            // initialize row pivot table
            int i;
            for( i = 0; i < size; i++ ) {
                rowPivot[i] = i;
            }

            // decompose - Gaussian elim. + partial pivoting
            int n1 = size - 1;
            // Elimination runs over the first size-1 columns only; the last pivot is checked after
            // the loop.
            for( int k = 0; k < n1; k++ ) {
                double lrgest = 0.0;
                int lrgest_idx = 0;

                // partial pivoting:
                for( i = k; i < size; i++ ) {
                    double cval = Abs(matrix[rowPivot[i], k]);
                    // Because of <=, the later row wins a tie. If the whole column is zero, the
                    // last row is chosen and its zero pivot then returns false.
                    if( lrgest <= cval ) {
                        lrgest_idx = i;
                        lrgest = cval;
                    }
                }

                // flip row assignments:
                int rpk = rowPivot[k];
                // Only pivot indices are swapped; the matrix rows stay in place, and every later
                // access goes through rowPivot.
                rowPivot[k] = rowPivot[lrgest_idx];
                rowPivot[lrgest_idx] = rpk;

                // use row indirect addressing in decompose:
                int rowk = rowPivot[k];
                double pivel = matrix[rowk, k];

                if( pivel == 0 ) {
                    return false; // matrix is singular
                }

                // Only columns right of k are updated. Entries below the pivot are never zeroed in
                // storage, since back substitution reads only the diagonal and columns j > i.
                for( i = k + 1; i < size; i++ ) {
                    // vectorize-able:
                    int rowi = rowPivot[i];
                    double rik = matrix[rowi, k]/pivel;
                    for( int j = k + 1; j < size; j++ ) {
                        matrix[rowi, j] -= rik*matrix[rowk, j];
                    }
                    rgtVec[rowi] -= rik*rgtVec[rowk];
                }
            }

            if( matrix[rowPivot[size - 1], size - 1] == 0 ) {
                return false;   // singular matrix
            }

            // back subst:
            for( i = size; --i >= 0; ) {
                int rowi = rowPivot[i];     // use row-indirect addressing
                double sum = rgtVec[rowi];

                // Subtracts the terms of the unknowns j > i, which were solved in earlier passes
                // from the bottom up.
                for( int j = size; --j > i; ) {
                    sum -= matrix[rowi, j] * result[j];
                }

                double diagVal = matrix[rowi, i];
                result[i] = sum / diagVal;
            }
            return true;
        }

        /// <summary>
        /// Eliminates on matrix while applying the same row operations to matrixOut, which starts
        /// as identity; matrix is overwritten. With ignoreSingularities, a zero pivot during
        /// elimination skips that column, and a zero pivot in back substitution is replaced by
        /// 1e-16, so the call returns true instead of false.
        /// </summary>
        public bool Invert(double[,] matrix, double[,] matrixOut, bool ignoreSingularities) {
            int size = matrix.GetLength(0);

            if( matrix.GetLength(1) != size ) {
                throw new ArgumentException("Only square matrices currently allowed");
            }

            if( matrix.GetLength(1) != size || matrixOut.GetLength(0) != size || matrixOut.GetLength(1) != size ) {
                throw new ArgumentException("Mismatching sizes");
            }

            if( rowPivot.Length < size ) {
                rowPivot = new int[size * 2 + 5];
            }

            // Initialize row pivot table
            int i, j;
            for( i = 0; i < size; i++ ) {
                rowPivot[i] = i;
            }

            // Initialize matrixOut to identity
            for( i = 0; i < size; i++ ) {
                for( j = 0; j < size; j++ ) {
                    matrixOut[i, j] = (i == j) ? 1.0 : 0.0;
                }
            }

            // Decompose - Gaussian elim. + partial pivoting
            for( int k = 0; k < size - 1; k++ ) {
                double lrgest;
                int lrgest_idx;

                // Partial pivoting:
                lrgest = 0.0;
                lrgest_idx = 0;
                for( i = k; i < size; i++ ) {
                    double cval = Math.Abs(matrix[rowPivot[i], k]);
                    if( cval >= lrgest ) {
                        lrgest_idx = i;
                        lrgest = cval;
                    }
                }

                // Flip row assignments:
                int rpk = rowPivot[k];
                rowPivot[k] = rowPivot[lrgest_idx];
                rowPivot[lrgest_idx] = rpk;

                // Use row indirect addressing in decompose:
                double pivel = matrix[rowPivot[k], k];

                if( pivel == 0 && !ignoreSingularities ) {
                    return false; // Matrix is singular
                }
                if( pivel == 0 ) {
                    continue;
                }

                // Mirrors the row operations in Solve, but applies them to every column of
                // matrixOut, because the right side here is the whole identity.
                for( i = k + 1; i < size; i++ ) {
                    // Vectorize-able:
                    double rik = matrix[rowPivot[i], k]/pivel;

                    for( j = k + 1; j < size; j++ ) {
                        matrix[rowPivot[i], j] -= rik*matrix[rowPivot[k], j];
                    }

                    for( j = 0; j < size; j++ ) {
                        matrixOut[rowPivot[i], j] -= rik*matrixOut[rowPivot[k], j];
                    }
                }
            }

            // Back subst:
            for( int k = size - 1; k >= 0; k-- ) {
                // Working upward, each physical row of matrixOut is scaled by its reciprocal pivot
                // and then loses multiples of the finished rows below it. This leaves the rows of
                // the inverse at their pivoted positions.
                double pivel = matrix[rowPivot[k], k];
                double rrpivel;
                if( pivel == 0.0 ) {
                    if( !ignoreSingularities )
                        return false;

                    rrpivel = 1.0/1.0e-16;
                }
                else {
                    rrpivel = 1.0/pivel;
                }

                for( j = 0; j < size; j++ ) {
                    matrixOut[rowPivot[k], j] *= rrpivel;
                }
                for( j = size - 1; j > k; j-- ) {
                    // Vectorize-able:
                    double ekj = matrix[rowPivot[k], j] * rrpivel;
                    for( i = 0; i < size; i++ ) {
                        matrixOut[rowPivot[k], i] -= ekj * matrixOut[rowPivot[j], i];
                    }
                }
            }

            // Permute matrix (reuse it!):
            for( i = 0; i < size; i++ ) {
                for( j = 0; j < size; j++ ) {
                    matrix[i, j] = matrixOut[i, j];
                }
            }

            // Permute columns back:
            for( i = 0; i < size; i++ ) {
                // Row i of the result is taken from physical row rowPivot[i], undoing the indirect
                // addressing; matrix serves as the temporary copy so that matrixOut can be
                // overwritten.
                int rowi = rowPivot[i];
                for( j = 0; j < size; j++ ) {
                    matrixOut[i, j] = matrix[rowi, j];
                }
            }

            return true;
        }

        /// <summary>
        /// Same as Invert with ignoreSingularities false, so any zero pivot returns false.
        /// </summary>
        public bool Invert(double[,] matrix, double[,]
            matrixOut) {
            return Invert(matrix, matrixOut, false);
        }

        /// <summary>
        /// Computes matrixOut = op1*op2 after checking that op1 has outRows rows, op2 has outCols
        /// columns and the inner sizes agree, e.g. 2x3 times 3x4 into 2x4. matrixOut must not be
        /// either operand, because entries are written while the operands are still being read.
        /// </summary>
        public static void Multiply(double[,] op1, double[,] op2, double[,] matrixOut) {
            // Ensure that the in and out sizes match
            int outRows = matrixOut.GetLength(0);
            int outCols = matrixOut.GetLength(1);

            if( op1.GetLength(0) != outRows ) {
                throw new ArgumentException("Mismatching sizes");
            }

            if( op2.GetLength(1) != outCols ) {
                throw new ArgumentException("Mismatching sizes");
            }

            int opCommonNum = op1.GetLength(1);
            if( op2.GetLength(0) != opCommonNum ) {
                throw new ArgumentException("Mismatching sizes");
            }

            for( int i = 0; i < outRows; i++ ) {
                for( int j = 0; j < outCols; j++ ) {
                    double sum = 0.0;

                    for( int k = 0; k < opCommonNum; k++ ) {
                        sum += op1[i, k]*op2[k, j];
                    }

                    matrixOut[i, j] = sum;
                }
            }
        }

        /// <summary>
        /// Returns a vector (u0,u1), not normalized, that zeroes one row of the 2x2 matrix C: the
        /// row holding the largest magnitude, with ties going to row 1. Within that row the larger
        /// entry becomes the divisor and the other component is set to 1. Example: for row (2,4),
        /// max1 &gt; max0 gives u0 = 1 and u1 = -0.5, and 2*1 + 4*(-0.5) = 0.
        /// </summary>
        private static void FindNullVec(double C00, double C01, double C10, double C11, out double u0, out double u1) {
            // Find biggest value on the diagonal
            double max0 = Math.Abs(C00);
            double max1 = Math.Abs(C01);
            double max = Math.Max(max0, max1);

            double min0 = Math.Abs(C10);
            double min1 = Math.Abs(C11);
            double min = Math.Max(min0, min1);

            if( max > min ) {
                // Select coordinates to avoid singularities
                if( max1 > max0 ) {
                    // Zero row 1
                    u0 = 1.0;
                    u1 = -C00 / C01;
                }
                else {
                    // Zero row 0
                    u1 = 1.0;
                    u0 = -C01 / C00;
                }
            }
            else {
                // Select coordinates to avoid singularities
                if( min1 > min0 ) {
                    // Zero column 1
                    u0 = 1.0;
                    u1 = -C10 / C11;
                }
                else {
                    // Zero column 0
                    u1 = 1.0;
                    u0 = -C11 / C10;
                }
            }
        }

        /// <summary>
        /// Finds P and a diagonal D with matrix = P*D*P^-1: the columns of pOut are eigenvectors,
        /// diag holds the eigenvalues and pInvOut is the inverse of pOut. Returns false when no
        /// real form of this kind is found or when the Mapack call throws.
        /// </summary>
        public bool Diagonalize(double[,] matrix, double[,] pInvOut, double[] diag, double[,] pOut) {
            if( matrix.GetLength(0) != matrix.GetLength(1) ) {
                throw new ArgumentException("Matrix must be square", "matrix");
            }

            int size = matrix.GetLength(0);

            if( pInvOut.GetLength(0) != size || pInvOut.GetLength(1) != size ) {
                throw new ArgumentException("Matrix size mismatch", "pInvOut");
            }

            if( pOut.GetLength(0) != size || pOut.GetLength(1) != size ) {
                throw new ArgumentException("Matrix size mismatch", "pOut");
            }

            if( diag.GetLength(0) != size ) {
                throw new ArgumentException("Matrix size mismatch", "diag");
            }

            // Handle the trivial cases
            if( size == 0 ) {
                return true;
            }

            // A 1x1 matrix is already diagonal, so P is the identity.
            if( size == 1 ) {
                pInvOut[0, 0] = 1.0;
                pOut[0, 0] = 1;
                diag[0] = matrix[0, 0];
                return true;
            }

            if( size == 2 ) {
                double A00 = matrix[0, 0];
                double A01 = matrix[0, 1];
                double A10 = matrix[1, 0];
                double A11 = matrix[1, 1];

                // Note: We must ensure symmetry!

                // Compute the eigenvalues

                double avg = (A00 + A11)*0.5;
                // avg squared minus the determinant is the discriminant of the characteristic
                // equation. If it is zero or negative, the eigenvalues are repeated or complex and
                // the method returns false.
                double tmpVal = avg*avg - (A00*A11 - A01*A10);
                double l0, l1;

                if( tmpVal <= 0 )
                    return false;   // Can't diagonalize

                double sqrt = Math.Sqrt(tmpVal);
                // The eigenvalues are avg plus or minus the root, with l0 the smaller. Example:
                // [[2,1],[1,2]] has avg 2, determinant 3 and discriminant 1, so l0 = 1 and l1 = 3.
                l0 = avg - sqrt;
                l1 = avg + sqrt;

                double ru0, ru1, rv0, rv1;
                double rl0, rl1;

                // Each eigenvector is a null vector of the matrix minus its eigenvalue times
                // identity; for the example these are (-1,1) and (1,1).
                FindNullVec(A00 - l0, A01, A10, A11 - l0, out ru0, out ru1);
                FindNullVec(A00 - l1, A01, A10, A11 - l1, out rv0, out rv1);

                // Check
                rl0 = (A00*ru0 + A01*ru1)/(l0);
                rl0 = (A10*ru0 + A11*ru1)/(l0);
                rl0 = (A00*rv0 + A01*rv1)/(l1);
                rl0 = (A10*rv0 + A11*rv1)/(l1);

                // Eigenvectors go in as columns, the one for l0 first, so diag[0] pairs with l0.
                pOut[0, 0] = ru0;
                pOut[1, 1] = rv1;
                pOut[1, 0] = ru1;
                pOut[0, 1] = rv0;
                

                // Invert pOut:
                double iv = 1.0 / (pOut[0, 0]*pOut[1, 1] - pOut[0, 1]*pOut[1, 0]);
                // Closed-form 2x2 inverse using the reciprocal determinant iv. The example gives
                // pOut [[-1,1],[1,1]], iv = -0.5 and pInvOut [[-0.5,0.5],[0.5,0.5]].
                pInvOut[0, 0] = pOut[1, 1]*iv;
                pInvOut[0, 1] = -pOut[0, 1]*iv;
                pInvOut[1, 0] = -pOut[1, 0]*iv;
                pInvOut[1, 1] = pOut[0, 0]*iv;

                // Compute the diagonalized matrix D':
                if( tmp2x2_1 == null ) tmp2x2_1 = new double [2,2];
                // Only the diagonal of pInvOut*matrix*pOut is formed, which gives diag (1,3) for
                // the example.
                Multiply(matrix, pOut, tmp2x2_1);

                diag[0] = pInvOut[0, 0]*tmp2x2_1[0, 0] + pInvOut[0, 1]*tmp2x2_1[1, 0];
                diag[1] = pInvOut[1, 0]*tmp2x2_1[0, 1] + pInvOut[1, 1]*tmp2x2_1[1, 1];

                return true;
            }

            // Use Mapack to diagonalize the matrix
            try {
                // Larger matrices go to Mapack, which is handed diag and pOut to fill. A false
                // result or any exception makes the method return false; an exception is logged
                // first.
                if( !Mapack.MapackWrapper.Diagonalize(matrix, diag, pOut) ) {
                    return false;
                }
            }
            catch( System.Exception e ) {
                dbgLogger.Error("Diagonalization threw an exception", e);
                return false;
            }


            // Invert overwrites its input, so it gets a clone and pOut stays intact.
            double[,] matrixTmp = (double[,]) pOut.Clone();

            if( !Invert(matrixTmp, pInvOut) ) {
                // Couldn't invert, i.e. matrix singular
                return false;
            }

            return true;
        }
    }
}
