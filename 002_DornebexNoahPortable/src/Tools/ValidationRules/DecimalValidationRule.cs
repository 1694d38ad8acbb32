namespace Dornebex.Noah.Portable.Tools.ValidationRules
{
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Windows.Controls;

    /// <summary>
    /// Class DecimalValidationRule
    /// Implements the <see cref="System.Windows.Controls.ValidationRule" />
    /// </summary>
    /// <seealso cref="System.Windows.Controls.ValidationRule" />
    public class DecimalValidationRule : ValidationRule
    {
        /// <summary>
        /// Gets or sets a value indicating whether [allow empty].
        /// </summary>
        /// <value><c>true</c> if [allow empty]; otherwise, <c>false</c>.</value>
        public bool AllowEmpty { get; set; }

        /// <summary>
        /// The minimum
        /// </summary>
        private decimal min = decimal.MinValue;
        /// <summary>
        /// Gets or sets the minimum.
        /// </summary>
        /// <value>The minimum.</value>
        public decimal Min { get { return this.min; } set { this.min = value; } }

        /// <summary>
        /// The maximum
        /// </summary>
        private decimal max = decimal.MaxValue;
        /// <summary>
        /// Gets or sets the maximum.
        /// </summary>
        /// <value>The maximum.</value>
        public decimal Max { get { return this.max; } set { this.max = value; } }

        /// <summary>
        /// The field name
        /// </summary>
        private string fieldName = "Field";
        /// <summary>
        /// Gets or sets the name of the field.
        /// </summary>
        /// <value>The name of the field.</value>
        public string FieldName { get { return this.fieldName; } set { this.fieldName = value; } }

        /// <summary>
        /// The custom message
        /// </summary>
        private string customMessage = string.Empty;
        /// <summary>
        /// Gets or sets the custom message.
        /// </summary>
        /// <value>The custom message.</value>
        public string CustomMessage { get { return this.customMessage; } set { this.customMessage = value; } }


        /// <summary>
        /// When overridden in a derived class, performs validation checks on a value.
        /// </summary>
        /// <param name="value">The value from the binding target to check.</param>
        /// <param name="cultureInfo">The culture to use in this rule.</param>
        /// <returns>A <see cref="ValidationResult" /> object.</returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Spaces and '%' are trimmed from both ends, so "12.5 %" validates as 12.5. A null or
            // non-string value becomes empty.
            string str = (value as string ?? string.Empty).Trim(new char[] { ' ', '%' });

            // Empty input passes only when AllowEmpty is set. Otherwise it fails the parse below.
            if (this.AllowEmpty && string.IsNullOrEmpty(str))
            {
                return new ValidationResult(true, null);
            }

            decimal decimalValue;
            // Parsing uses the thread culture, not the cultureInfo argument, and NumberStyles.Any,
            // so thousands separators, currency symbols and exponents are accepted.
            if (!decimal.TryParse(str, System.Globalization.NumberStyles.Any, Thread.CurrentThread.CurrentCulture, out decimalValue))
            {
                return new ValidationResult(false, string.Format("{0} must contain an decimal value.", this.FieldName));
            }
            else if (decimalValue < this.Min || decimalValue > this.Max)
            {
                // A CustomMessage, when set, replaces only the range message. A parse failure
                // still uses the standard text.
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
