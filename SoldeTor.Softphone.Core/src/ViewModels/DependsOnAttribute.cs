using System;

namespace SoldeTor.Softphone.Core.ViewModels
{
    /// <summary>
    /// The property changes with the property named first; further names follow a path into that
    /// property's value, e.g. (SelectedCall, IsMuted): when SelectedCall or its IsMuted changes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public sealed class DependsOnAttribute : Attribute
    {
        public DependsOnAttribute(params string[] path)
        {
            Path = path ?? Array.Empty<string>();
        }

        public string[] Path { get; }
    }
}
