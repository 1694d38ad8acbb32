/*
 * Checks that bound text is a 64-bit integer inside an inclusive range and returns an invalid
 * ValidationResult whose message names FieldName when it is not. Empty text passes only when
 * AllowEmpty is set. A non-empty CustomMessage replaces only the range message; the parse message
 * never changes.
 */
namespace Dornebex.Noah.Portable.Tools.ValidationRules
{
    using System.Globalization;
    using System.Linq;
    using System.Windows.Controls;

    public class IntegerValidationRule : ValidationRule
    {
        public bool AllowEmpty { get; set; }

        /// <summary>
        /// Min and Max default to the full long range, so the range check can only fail once a
        /// caller narrows one of them.
        /// </summary>
        private long min = long.MinValue;
        public long Min { get { return this.min; } set { this.min = value; } }

        private long max = long.MaxValue;
        public long Max { get { return this.max; } set { this.max = value; } }

        private string fieldName = "Field";
        public string FieldName { get { return this.fieldName; } set { this.fieldName = value; } }

        private string customMessage = string.Empty;
        public string CustomMessage { get { return this.customMessage; } set { this.customMessage = value; } }


        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // A non-string value becomes null here, so without AllowEmpty it fails parsing and
            // gets the integer-format message.
            string str = value as string;

            if (this.AllowEmpty && string.IsNullOrEmpty(str))
            {
                return new ValidationResult(true, null);
            }

            long integerValue;
            // This overload uses the current culture's integer style, so surrounding spaces and a
            // leading sign are accepted, while "1,000", "3.5" or anything beyond the long range
            // fail.
            if (!long.TryParse(str, out integerValue))
            {
                return new ValidationResult(false, string.Format("{0} must contain an integer value.", this.FieldName));
            }
            else if (integerValue < this.Min || integerValue > this.Max)
            {
                if (!string.IsNullOrEmpty(this.CustomMessage))
                {
                    return new ValidationResult(false, this.CustomMessage);
                }
                return new ValidationResult(false, string.Format("{0} must be between {1} and {2}.", this.FieldName, this.Min, this.Max));
            }
            return new ValidationResult(true, null);
        }
    }

}
