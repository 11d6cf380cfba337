// Stand-in for Blazorise: the enums, event args and validation rules the shop uses (the real library is paid).
using System;
using System.Text.RegularExpressions;

namespace Blazorise
{
    /// <summary>State of one Validation, or of a whole Validations group.</summary>
    public enum ValidationStatus { None, Success, Error }

    /// <summary>Kind of text a TextEdit holds; Password renders a password input.</summary>
    public enum TextRole { Text, Password }

    /// <summary>The HTML type of a Button.</summary>
    public enum ButtonType { Button, Submit }

    /// <summary>Passed to a validator: the field's current value, and the status the validator sets.</summary>
    public class ValidatorEventArgs : EventArgs
    {
        public ValidatorEventArgs(object value) => Value = value;

        public object Value { get; }

        public ValidationStatus Status { get; set; } = ValidationStatus.None;
    }

    /// <summary>Raised by Validations when the combined status of its fields is known.</summary>
    public class ValidationsStatusChangedEventArgs : EventArgs
    {
        public ValidationsStatusChangedEventArgs(ValidationStatus status) => Status = status;

        public ValidationStatus Status { get; }
    }

    /// <summary>Ready-made validators for Validation.Validator.</summary>
    public static class ValidationRule
    {
        static readonly Regex Email = new(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.CultureInvariant);

        /// <summary>Success when the value is a non-blank text, Error otherwise.</summary>
        public static void IsNotEmpty(ValidatorEventArgs e) =>
            e.Status = string.IsNullOrWhiteSpace(e.Value?.ToString()) ? ValidationStatus.Error : ValidationStatus.Success;

        /// <summary>Success when the value looks like an e-mail address (name@domain.tld), Error otherwise.</summary>
        public static void IsEmail(ValidatorEventArgs e) =>
            e.Status = Email.IsMatch(e.Value?.ToString()?.Trim() ?? "") ? ValidationStatus.Success : ValidationStatus.Error;
    }
}
