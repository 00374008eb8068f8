namespace CaptureCore
{
    /// <summary>
    /// Running average of doubles. The start value is added to the sum but not counted as a sample.
    /// </summary>
    internal class AverageDoubleValue
    {
        public AverageDoubleValue(double defaultValue)
        {
            // With no updates, Value returns this start value. After updates it still adds to the
            // sum: start 10, updates 20 and 30 give (10+20+30)/2 = 30.
            Sum = defaultValue;
        }

        public void Update(double value)
        {
            Sum += value;
            Times++;
        }

        public double Value
        {
            get
            {
                // Stops a divide by zero before the first update.
                if (Times <= 0)
                {
                    return Sum;
                }
                return Sum / Times;
            }
        }

        #region fields
        private double Sum;
        private int Times;
        #endregion
    }
}
