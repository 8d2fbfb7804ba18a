/*
 * A missing profile name, whether null or empty, gives the attribute's message; any other name
 * gives null, which means it is valid.
 */
using KneeboardBuilder.Validation;
using Xunit;

namespace KneeboardBuilder.Tests
{
    public class ValidationTests
    {
        [Fact]
        public void StringCannotBeEmptyGivesItsMessageOnlyForAMissingName()
        {
            var rule = new StringCannotBeEmptyAttribute("Specify the profile name");

            Assert.Equal("Specify the profile name", rule.ValidateProperty(null));
            Assert.Equal("Specify the profile name", rule.ValidateProperty(""));
            Assert.Null(rule.ValidateProperty("Carrier"));
        }
    }
}
