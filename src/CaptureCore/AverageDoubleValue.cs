namespace CaptureCore
{
    /// <summary>
    /// Running average of doubles. The start value is reported until the first sample arrives.
    /// </summary>
    internal class AverageDoubleValue
    {
        public AverageDoubleValue(double defaultValue)
        {
            // With no updates, Value returns this start value. After updates only the readings
            // count: start 10, updates 20 and 30 give (20+30)/2 = 25.
            Sum = defaultValue;
        }

        public void Update(double value)
        {
            // The start value only stands for "no reading yet"; the first reading replaces it.
            if (Times == 0)
            {
                Sum = 0;
            }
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
