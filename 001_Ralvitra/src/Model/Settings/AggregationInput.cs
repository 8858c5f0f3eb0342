/*
 * Pairs a display label with an input type.
 */
using Ralvitra.Model.Synching;
using Prism.Mvvm;

namespace Ralvitra.Model.Settings
{
    public class AggregationInput
    {
        public string Label { get; set; }
        public InputType Input { get; set; }
    }
}
