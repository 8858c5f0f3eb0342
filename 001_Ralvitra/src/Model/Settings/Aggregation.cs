/*
 * In-memory display item for one aggregated value: order, label, sublabel, the value as text,
 * units and color, each raising change notification for bindings. It has no table attributes; DbId
 * carries a database id.
 */
using Ralvitra.Model.Synching;
using Prism.Mvvm;

namespace Ralvitra.Model.Settings
{
    public class Aggregation : BindableBase
    {
        int order;
        public int Order
        {
            get { return order; }
            set { SetProperty(ref order, value); }
        }

        string label;
        public string Label
        {
            get { return label; }
            set { SetProperty(ref label, value); }
        }

        string subLabel;
        public string SubLabel
        {
            get { return subLabel; }
            set { SetProperty(ref subLabel, value); }
        }

        string val;
        public string Value
        {
            get { return val; }
            set { SetProperty(ref val, value); }
        }

        string unitsLabel;
        public string UnitsLabel
        {
            get { return unitsLabel; }
            set { SetProperty(ref unitsLabel, value); }
        }

        string color;
        public string Color
        {
            get { return color; }
            set { SetProperty(ref color, value); }
        }

        /// <summary>
        /// Plain property: changing it does not update bindings.
        /// </summary>
        public int DbId { get; set; }
    }
}
