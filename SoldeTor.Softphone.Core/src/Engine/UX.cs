/*
 * Static Xamarin.Forms helpers. They upper-case table section titles, show alerts and
 * confirmations with a fixed title and fixed button texts, and build action sheets.
 * ActionSheetBuilder collects an optional cancel entry, an optional destructive entry and any
 * number of plain commands. Display shows them all in one sheet, then runs the action of whichever
 * entry's text the user picked.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SoldeTor.Softphone.Core.Engine
{
    public static class UX
    {
        private static class Strings
        {
            public static string Title = "SoftPhone";
            public static string OK = "OK";
            public static string Cancel = "Cancel";
        }

        #region Style_Applier
        /// <summary>
        /// upper-cases the titles of the sections of the given table
        /// </summary>
        /// <param name="table"></param>
        public static void ApplySectionsStyle(TableView table)
        {
            // Only sections with a non-empty title change; null or empty titles are left as they
            // are.
            foreach (TableSection section in table.Root)
            {
                if (!string.IsNullOrEmpty(section.Title))
                {
                    section.Title = section.Title.ToUpper();
                }
            }
        }
        #endregion

        #region Mostly boiler plate prompts
        public static Task DisplayDone(Page page)
        {
            return DisplayAlert(page, "Done");
        }

        public static Task DisplayException(Page page, System.Exception ex)
        {
            // Only the exception's Message is shown, prefixed with "FAILED: "; the stack trace and
            // inner exceptions do not appear.
            return DisplayAlert(page, "FAILED: " + ex.Message);
        }

        public static Task DisplayAlert(Page page, string message)
        {
            return page.DisplayAlert(Strings.Title, message, Strings.OK);
        }

        public static Task<bool> DisplayConfirmationAlert(Page page, string title, string message = "Are you sure?")
        {
            // Resolves to true when OK is tapped and false when Cancel is tapped.
            return page.DisplayAlert(Strings.Title, message, Strings.OK, Strings.Cancel);
        }
        #endregion

        #region Helpful Boiler Plate
        public class ActionCell : TextCell
        {
            public ActionCell(string text, System.Action tapped = null)
                : base()
            {
                Text = text;
                // The Tapped handler is attached only when an action is given, so a cell built
                // without one does nothing when tapped.
                if (tapped != null)
                {
                    Tapped += (sender, e) => tapped();
                }
            }
        }

        public class ActionCommand
        {
            public readonly string Text;
            public readonly System.Action Action;
            public ActionCommand(string text, System.Action action)
            {
                Text = text;
                Action = action;
            }
        }

        public class DestructionCommand : ActionCommand
        {
            public DestructionCommand(string text, System.Action action) : base(text, action) { }
        }

        public class CancelCommand : ActionCommand
        {
            public CancelCommand(string text, System.Action action) : base(text, action) { }
        }

        /// <summary>
        /// Being async void, this returns to its caller at the first await; the chosen action runs
        /// later, once the sheet closes.
        /// </summary>
        static async void DisplayActionSheetCommands(Page page, CancelCommand cancel, DestructionCommand destruction, params ActionCommand[] buttons)
        {
            var result = await page.DisplayActionSheet(Strings.Title, cancel?.Text, destruction?.Text, buttons.Select(c => c.Text).ToArray());
            // A null result runs no action at all.
            if (result == null)
            {
                return;
            }
            // Choices are matched by text, with cancel checked before destruction; a plain command
            // sharing either text is never reached, and among plain commands the first with
            // matching text wins.
            if (result.Equals(cancel?.Text))
            {
                cancel?.Action?.Invoke();
            }
            else if (result.Equals(destruction?.Text))
            {
                destruction?.Action?.Invoke();
            }
            else
            {
                buttons?.FirstOrDefault(c => result.Equals(c.Text)).Action();
            }
        }

        public class ActionSheetBuilder
        {
            CancelCommand _cancel;
            DestructionCommand _destruction;
            readonly List<ActionCommand> _commands;
            public ActionSheetBuilder()
            {
                _commands = new List<ActionCommand>();
            }

            public void AddCancel()
            {
                // The cancel entry runs an empty action, so picking it only closes the sheet;
                // calling AddCancel again replaces it.
                _cancel = new CancelCommand(Strings.Cancel, () => { });
            }

            public void AddDestruction(string text, System.Action action)
            {
                // Only one destructive entry is kept; a later call replaces the earlier one.
                _destruction = new DestructionCommand(text, action);
            }

            public void AddCommand(string text, System.Action action)
            {
                // Commands keep their insertion order, which becomes the order of the sheet's
                // buttons.
                _commands.Add(new ActionCommand(text, action));
            }

            public void Display(Page page)
            {
                // A snapshot array is passed, so later AddCommand calls do not affect a sheet
                // already shown.
                DisplayActionSheetCommands(page, _cancel, _destruction, _commands.ToArray());
            }
        }
        #endregion
    }
}
