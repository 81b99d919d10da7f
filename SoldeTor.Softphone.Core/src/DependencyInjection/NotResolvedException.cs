/*
 * Exception for a property that could not be resolved. It carries the property's name and type
 * alongside the message, and the shorter constructors chain into the full one.
 */
using System;

namespace SoldeTor.Softphone.Core.DependencyInjection
{
    public class NotResolvedException : Exception
    {
        public string PropertyName { get; }
        public Type PropertyType { get; }

        /// <summary>
        /// Builds a default message from both values. The type is formatted with its ToString, so
        /// the message shows the type's full name.
        /// </summary>
        public NotResolvedException(string propertyName, Type propertyType)
            : this(
                  $"Unable to resolve property '{propertyName}' of type '{propertyType}'",
                  propertyName,
                  propertyType)
        {
        }

        public NotResolvedException(string message, string propertyName, Type propertyType)
            : this(message, null, propertyName, propertyType)
        {
        }

        /// <summary>
        /// The other constructors end here; the two-argument forms pass a null inner exception.
        /// </summary>
        public NotResolvedException(string message, Exception innerException, string propertyName, Type propertyType)
            : base(message, innerException)
        {
            PropertyName = propertyName;
            PropertyType = propertyType;
        }

    }
}
