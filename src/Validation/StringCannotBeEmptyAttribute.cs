namespace KneeboardBuilder.Validation
{
    /// <summary>
    /// The property's text must not be null or empty.
    /// </summary>
    public class StringCannotBeEmptyAttribute : ValidPropertyAttribute
    {
        private readonly string _message;

        public StringCannotBeEmptyAttribute(string message)
        {
            _message = message;
        }

        public override string ValidateProperty(object value)
        {
            return string.IsNullOrEmpty(value as string) ? _message : null;
        }
    }
}
