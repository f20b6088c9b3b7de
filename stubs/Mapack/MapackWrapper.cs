// Stand-in for Mapack's MapackWrapper: Diagonalize hands on to MathNet.Numerics' eigen decomposition.
using System;
using System.Numerics;
using MathNet.Numerics.LinearAlgebra;

namespace Mapack
{
    public static class MapackWrapper
    {
        /// <summary>
        /// Eigen-decomposes the square matrix: diag gets the eigenvalues and the columns of
        /// eigenvectors the matching eigenvectors, so that matrix = eigenvectors * diag * eigenvectors^-1.
        /// Returns false when an eigenvalue is complex, since real results can't express it.
        /// </summary>
        public static bool Diagonalize(double[,] matrix, double[] diag, double[,] eigenvectors)
        {
            var evd = Matrix<double>.Build.DenseOfArray(matrix).Evd();
            int size = diag.Length;
            for (int i = 0; i < size; i++)
            {
                Complex value = evd.EigenValues[i];
                if (Math.Abs(value.Imaginary) > 1e-12 * Math.Max(1.0, Math.Abs(value.Real)))
                    return false;
                diag[i] = value.Real;
                for (int row = 0; row < size; row++)
                    eigenvectors[row, i] = evd.EigenVectors[row, i];
            }
            return true;
        }
    }
}
