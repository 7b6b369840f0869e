/*
 * Multiplies x by itself y times in decimal, so y ≤ 0 gives 1 and Pow(10, 3) gives 1000; results
 * beyond decimal range throw OverflowException.
 */
namespace ExpressOA.Common
{
    /// <summary>
    /// 数学运算
    /// </summary>
    public static class MyMath
    {
        /// <summary>
        /// 整数的幂
        /// </summary>
        public static decimal Pow(int x, int y)
        {
            decimal result = 1;
            for (int i = 0; i < y; i++)
                result *= x;
            return result;
        }
    }
}
