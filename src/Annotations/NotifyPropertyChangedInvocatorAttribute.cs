using System;

namespace KneeboardBuilder.Annotations
{
    /// <summary>
    /// Marks a method that raises PropertyChanged; for code analysis only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
    }
}
