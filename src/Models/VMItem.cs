/*
 * Pairs a display label with a string value, both given to the constructor.
 */
namespace FirmwareUpgrade.Models
{
    public class VMItem
    {
        public string Label { get; set; }
        public string Value { get; set; }
        public VMItem(string label,string value)
        {
            Label = label;
            Value = value;
        }
    }
}
