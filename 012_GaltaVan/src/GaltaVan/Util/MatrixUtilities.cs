/*
 * Dense linear algebra on jagged double arrays: allocation, copying, a matrix-vector product,
 * solving a square system and inverting a square matrix. solve and invert both run Gaussian
 * elimination with partial pivoting. They record row swaps in the instance's rowPivot index array
 * instead of moving rows, then back-substitute through that index. Because rowPivot is
 * per-instance scratch that grows on demand, getThreadInstance gives each thread its own instance
 * from a locked table keyed by Thread.
 */
using System;
using System.Collections;
using System.Threading;

namespace GaltaVan.Util
{
	public class MatrixUtilities
	{
		public static MatrixUtilities getThreadInstance()
		{
			Thread currentThread= Thread.CurrentThread;
			// The lock guards the shared table, since several threads may look up or insert their
			// own entries at the same time.
			lock(instanceTable.SyncRoot)
			{
				MatrixUtilities util=(MatrixUtilities) instanceTable[currentThread];
				if(util==null)
					instanceTable[currentThread]=util=new MatrixUtilities();
				
				return util;
			}
		}

		public static readonly MatrixUtilities lazyInstance=new MatrixUtilities();
		private static Hashtable instanceTable=new Hashtable();

		private double[] rgtVec=new double[3];
		/// <summary>
		/// Pivot scratch array; solve and invert replace it with height*2+5 entries when a larger
		/// matrix arrives, so it only grows.
		/// </summary>
		private int[] rowPivot=new int[10];
		
		private static double abs(double _value)
		{
			return _value<0 ? -_value : _value;
		}

		public static double[][] createPrimitiveMatrix(int height, int width)
		{
			double[][] matrix=new double[height][];
			for(int row=height;--row>=0;)
				matrix[row]=new double[width];
			return matrix;
		}

		/// <summary>
		/// Copies src content to dst, assuming identical dimensions
		/// </summary>
		public static void copy(double[][] dst, double[][] src)
		{
			for(int row=src.Length;--row>=0;)
			{
				double[] dstRow=dst[row];
				double[] srcRow=src[row];
				for(int col=srcRow.Length;--col>=0;)
					dstRow[col]=srcRow[col];
			}
		}

		/// <summary>
		/// vecOut[y] gets row y of matrix dotted with vector; the column count comes from
		/// vector.Length, and vecOut needs matrix.Length entries.
		/// </summary>
		public static void multiply(double[][] matrix, double[] vector, double[] vecOut)
		{
			for(int y=matrix.Length;--y>=0;)
			{
				double sum=0;
				double[] matrixRow=matrix[y];
				for(int x=vector.Length;--x>=0;)
				{
					sum+=matrixRow[x]*vector[x];
				}
				vecOut[y]=sum;
			}
		}
		
		//Gauss-Jordan pivot elimination
		public bool solve(double[][] matrix,
								double[] rgtVec,
								double[] result)
		{
			// Works in place: matrix and rgtVec are changed by the elimination, and result is
			// indexed by unknown, not by pivot row. A 1 by 1 system is divided directly.
			int height=matrix.Length;
			int n=height;
			if(n==1)
			{
				if(matrix[0][0]==0)
					return false;

				result[0]=rgtVec[0]/matrix[0][0];
				return true;
			}
			if(rowPivot.Length<height)
				rowPivot=new int[height*2+5];

			int row;
			for(row=0;row<n;row++) //create pivot index
				rowPivot[row]=row;

			int n1=n-1;
			for(int i=0;i<n1;i++) //for each row
			{
				//find largest rgt row coefficients
				double max=0;
				int maxindex=0;
				for(int k=i;k<n;k++)
				{
					double tmp=abs(matrix[rowPivot[k]][i]);
					// Using <= lets ties go to the later row; if the whole column is zero,
					// maxindex ends on the last row and the zero-pivot check below returns false.
					if(max<=tmp)
					{
						maxindex=k;
						max=tmp;
					}
				}

				//swap rows (in vectors of idices)
				int j=rowPivot[i];
				rowPivot[i]=rowPivot[maxindex];
				rowPivot[maxindex]=j;

				int pivrow=rowPivot[i];
				//pivot row coefficient, if zero, unsolvable (?)
				double pivval=matrix[pivrow][i];
				if(pivval==0)
					return false;
					
				for(int irow=i+1;irow<n;irow++)
				{
					//i'th RHS row coefficient
					int rhsrow=rowPivot[irow];
					//RHS row value
					double rhscf=matrix[rhsrow][i]/pivval;
					// Column i of the eliminated rows is left as is rather than zeroed, because
					// back-substitution reads only columns right of the diagonal.
					for(int icol=i+1;icol<n;icol++)
						matrix[rhsrow][icol]-=
							rhscf*matrix[pivrow][icol];
						
					rgtVec[rhsrow]-=rhscf*rgtVec[pivrow];
				}
			}
			// The elimination loop stops at n-2, so the last pivot is checked only here.
			if(matrix[rowPivot[n-1]][n-1]==0)
				return false;

			// Example: [[1,2],[3,4]] with [5,6] pivots on row 1 and turns row 0 into 2/3 with
			// right side 3, so result[1]=3/(2/3)=4.5 and result[0]=(6-4*4.5)/3=-4.
			for(int triRow=n;--triRow>=0;)
			{
				int rowIdx=rowPivot[triRow];
				double sum=rgtVec[rowIdx];
				for(int triCol=n;--triCol>triRow;)
				{
					sum-=matrix[rowIdx][triCol]*result[triCol];
				}
				double rhsval=matrix[rowIdx][triRow];
				result[triRow]=sum/rhsval;
			}

			return true;
		}
		
		/// <summary>
		/// matrixOut must be a separate n by n array, and matrix is overwritten. With
		/// ignoreSingularities, zero pivots are skipped during elimination and multiplied by 1e16
		/// during back-substitution instead of returning false.
		/// </summary>
		public bool invert(double[][] matrix,
							double[][] matrixOut,
							bool ignoreSingularities)
		{
			int n=matrix.Length;
			if(rowPivot.Length<n)
				rowPivot=new int[n*2+5];

			for(int index=0;index<n;index++) //create pivot index
				rowPivot[index]=index;

			//initialize matrixOut to unity matrix
			for(int row=0;row<n;row++)
				for(int col=0;col<n;col++)
					matrixOut[row][col]=(row==col) ? 1.0 : 0.0;
			
			//triangularize matrix
			for(int i=0;i<n-1;i++) //for each row
			{
				//find largest rgt row coefficients
				double max=0.0;
				int maxindex=0;
				for(int k=i;k<n;k++)
				{
					double tmp=System.Math.Abs(matrix[rowPivot[k]][i]);
					if(tmp>=max)
					{
						max=tmp;
						maxindex=k;
					}
				}

				//swap rows (in vectors of idices)
				int j=rowPivot[i];
				rowPivot[i]=rowPivot[maxindex];
				rowPivot[maxindex]=j;

 				//pivot row coefficient, if zero, unsolvable (?)
				double pivval=matrix[rowPivot[i]][i];
				if(pivval==0 && !ignoreSingularities)
					return false;
				if(pivval==0)
					continue;
					
				// The same row operations applied to the identity in matrixOut build the inverse
				// alongside the triangularization.
				for(int irow=i+1;irow<n;irow++)
				{
					//row coefficient ratio
					double rhscf=matrix[rowPivot[irow]][i]/pivval;
					for(int icol=i+1;icol<n;icol++)
						matrix[rowPivot[irow]][icol]-=
							rhscf*matrix[rowPivot[i]][icol];

					//vector multiform of above triangularization
					for(int icol=0;icol<n;icol++)
						matrixOut[rowPivot[irow]][icol]-=
							rhscf*matrixOut[rowPivot[i]][icol];
				}
			}
			for(int row=n-1;row>=0;row--)
			{
				double val=matrix[rowPivot[row]][row];
				double pivot;
				if(val==0)
				{
					if(!ignoreSingularities)
						return false;
					pivot=1e16;
				}
				else
					pivot=1/val; //inverse of row divisor

				for(int newcol=0;newcol<n;newcol++)
					matrixOut[rowPivot[row]][newcol]*=pivot;

				// Rows later in pivot order were finished earlier in this descending loop, so
				// their matrixOut rows already hold final inverse rows. cval is prescaled because
				// this row was just multiplied by pivot.
				for(int eliminatedRow=n-1;eliminatedRow>row;eliminatedRow--)
				{
					double cval=matrix[rowPivot[row]][eliminatedRow]*pivot;
					for(int icol=0;icol<n;icol++)
						matrixOut[rowPivot[row]][icol]-=cval*matrixOut[rowPivot[eliminatedRow]][icol];
				}
			}
			//copy result
			for(int row=0;row<n;row++)
				for(int col=0;col<n;col++)
					matrix[row][col]=matrixOut[row][col];
				
			// Physical row rowPivot[r] of matrixOut holds inverse row r. Copying through matrix
			// first lets this loop unpermute into matrixOut without overwriting rows it has yet to
			// read.
			for(int row=0;row<n;row++)
			{
				double[] intmpd=matrix[rowPivot[row]];
				double[] outtmpd=matrixOut[row];
				for(int col=0;col<n;col++)
					outtmpd[col]=intmpd[col];
			}

			return true;
		}
		
		public bool invert(double[][] matrix,
						double[][] matrixOut)
		{
			// Returns false on any zero pivot instead of substituting 1e16.
			return invert(matrix, matrixOut, false);
		}
	}
}
