namespace IxleDex.Model
{
    // provide a class with an int Value and a double Category
    // that can be used in the ItemSource of a chart serie
    public class ChartDataPointIntDouble
    {
        public int Value { get; set; }
        public double Category { get; set; }

        public ChartDataPointIntDouble(int value, double category)
        {
            this.Value = value;
            this.Category = category;
        }

        /// <summary>
        /// Category is left unset here, so it keeps the double default of 0.
        /// </summary>
        public ChartDataPointIntDouble(int value)
        {
            this.Value = value;
        }
    }
}
