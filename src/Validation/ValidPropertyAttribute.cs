using System;

namespace KneeboardBuilder.Validation
{
    /// <summary>
    /// A rule on a view model property, checked by BaseViewModel.Validate.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public abstract class ValidPropertyAttribute : Attribute
    {
        /// <summary>
        /// Null when the value is valid, else the message to show.
        /// </summary>
        public abstract string ValidateProperty(object value);
    }
}
