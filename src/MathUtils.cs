namespace Utils
{
    public static class MathUtils
    {
        /// <summary>
        /// Maps value from min - max onto newMin - newMax, linearly.
        /// </summary>
        public static float Scale(float value, float min, float max, float newMin, float newMax)
        {
            // Not clamped: Scale(0.5, 0, 1, 700, 1400) = 1050; min equal to max gives infinity or
            // NaN.
            return newMin + (value - min) * (newMax - newMin) / (max - min);
        }
    }
}
