using System.Linq;
using KneeboardBuilder.Viewmodels;

namespace KneeboardBuilder.Validation
{
    /// <summary>
    /// No profile of that name may exist among the profiles the New Profile dialog was given
    /// (BaseViewModel.AvailableProfilesStatic).
    /// </summary>
    public class ProfileNameMustBeUniqueAttribute : ValidPropertyAttribute
    {
        private readonly string _message;

        public ProfileNameMustBeUniqueAttribute(string message)
        {
            _message = message;
        }

        public override string ValidateProperty(object value)
        {
            var profiles = BaseViewModel.AvailableProfilesStatic;
            if (profiles != null && profiles.Any(p => p != null && p.ProfileName == value as string))
            {
                return _message;
            }
            return null;
        }
    }
}
