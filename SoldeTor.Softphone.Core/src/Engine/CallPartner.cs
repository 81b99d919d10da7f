/*
 * Holds the number and display name of the other party in a call, plus an optional contact id.
 * TryToChange is the update path: it stops a bare number from overwriting a real display name,
 * updates each field through Replace, and raises ContentChanged with the ToString text if either
 * field changed. The ContactId setter raises ContactIdChanged on its own.
 */
using System;

namespace SoldeTor.Softphone.Core.Engine
{
    /// <summary>
    /// An object encapsulating the details of the CallPartner for a given Call object.
    /// </summary>
    public class CallPartner : ICallPartner
    {
        private string _number;
        private string _displayName;
        private string _contactId;

        public virtual string Number => _number;
        public virtual string DisplayName => _displayName;

        /// <summary>
        /// Only the number decides emptiness, so a partner with a display name but no number still
        /// counts as empty.
        /// </summary>
        public bool IsEmpty => string.IsNullOrEmpty(Number);
        public string ContactId
        {
            get { return _contactId; }
            set
            {
                // This is an ordinal, case-sensitive comparison, so setting the same id again
                // raises no event.
                if (!string.Equals(value, _contactId))
                {
                    _contactId = value;
                    ContactIdChanged?.Invoke(this, value);
                }
            }
        }

        public event EventHandler<string> ContentChanged;
        public event EventHandler<string> ContactIdChanged;

        public CallPartner() : this(string.Empty, string.Empty)
        {
        }
        public CallPartner(string number, string displayName)
        {
            _number = number;
            _displayName = displayName;
        }

        public override string ToString()
        {
            if (!string.IsNullOrWhiteSpace(this.DisplayName))
            {
                return this.DisplayName;
            }
            else
            {
                return this.Number;
            }
        }

        public bool TryToChange(string displayName)
        {
            return TryToChange(displayName, this.Number);
        }
        /// <summary>
        /// Trys to change and returns bool value is call partner instance is really changed.
        /// </summary>
        public bool TryToChange(string displayName, string number)
        {
            // For example, with display name "Alice" and number "100", TryToChange("100", "100")
            // puts "Alice" back, so only the number can change.
            if (!string.Equals(displayName, _displayName, StringComparison.OrdinalIgnoreCase) &&
                !string.IsNullOrEmpty(_displayName) &&
                !string.Equals(_displayName, number, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(displayName, number, StringComparison.OrdinalIgnoreCase))
            {
                // A display name that is only the number does not replace an existing real display name
                displayName = _displayName;
            }
            // The single "|" runs both Replace calls, so the number is still updated when the
            // display name has already changed.
            if (this.Replace(displayName, ref _displayName) |
                this.Replace(number, ref _number))
            {
                this.ContentChanged?.Invoke(this, this.ToString());

                return true;
            }

            return false;
        }

        internal virtual bool Replace(string newValue, ref string oldValue)
        {
            // A null or blank value never clears an existing field.
            if (string.IsNullOrWhiteSpace(newValue))
            {
                return false;
            }

            // A case-only difference such as "alice" against "Alice" counts as no change and
            // raises no event.
            if (string.Equals(newValue, oldValue, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            oldValue = newValue;
            return true;
        }
    }
}
