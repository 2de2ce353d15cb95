using System;

namespace IxleDex.Model
{
    // provide a class with an int Value and a DateTime Category
    // that can be used in the ItemSource of a chart serie
    public class ChartDataPointIntDate
    {
        public int Value { get; set; }
        public DateTime Category { get; set; }

        public ChartDataPointIntDate(int value, DateTime category)
        {
            this.Value = value;
            this.Category = category;
        }
    }
}
