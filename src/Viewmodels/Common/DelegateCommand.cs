using System;

namespace KneeboardBuilder.Viewmodels.Common
{
    /// <summary>
    /// A command that runs an action when its predicate allows it; the parameter is not used.
    /// </summary>
    public class DelegateCommand : DelegateCommandParameter
    {
        public DelegateCommand(Action execute, Func<bool> canExecute)
            : base(parameter => execute(), canExecute)
        {
        }
    }
}
