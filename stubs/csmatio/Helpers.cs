// Stand-in for the csmatio MAT-file library: array helpers.
namespace csmatio.common
{
    public static class Helpers
    {
        /// <summary>
        /// Joins a [row][col] array column after column, the order MATLAB keeps its data in.
        /// </summary>
        public static T[] Array2DTo1D<T>(T[][] array2D)
        {
            int rows = array2D.Length;
            int cols = rows > 0 ? array2D[0].Length : 0;
            T[] result = new T[rows * cols];
            for (int c = 0; c < cols; c++)
            {
                for (int r = 0; r < rows; r++)
                {
                    result[c * rows + r] = array2D[r][c];
                }
            }
            return result;
        }
    }
}
