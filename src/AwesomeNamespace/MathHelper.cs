/*
 * Float constants for pi, half of pi and twice pi.
 */
namespace AwesomeNamespace
{
    public static class MathHelper
    {
        public const float Pi = 3.1415927f;
        public const float HalfPi = 1.5707964f;
        public const float TwoPi = 6.2831855f;
    }
}
