namespace IxleDex.Model
{
    // provide a class with an int Value and an int Category
    // that can be used in the ItemSource of a chart serie
    public class ChartDataPointIntInt
    {
        public int Value { get; set; }
        public int Category { get; set; }

        public ChartDataPointIntInt(int value, int category)
        {
            this.Value = value;
            this.Category = category;
        }
    }
}
