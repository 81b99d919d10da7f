using System;
using CALBEREL.SoldeTor.Graphics;
using Xamarin.Forms;

namespace CALBEREL.SoldeTor.UI.Controls
{
    /// <summary>
    /// Automatically sizing editor for Android and iOS
    /// </summary>
    public class Editor : Xamarin.Forms.Editor
    {
        /// <summary>
        /// The default 0 means no line limit. OnMeasure only caps the height when this is above
        /// zero.
        /// </summary>
        public static BindableProperty AutoSizeLimitProperty = BindableProperty.Create("AutoSizeLimit", typeof(int), typeof(Editor), 0);

        #region iOS specific
        private double height;
        private double heightLine;
        #endregion

        public Editor()
        {
            #region iOS specific
            // NaN means not yet measured. The first size allocation fills both fields once.
            this.height = double.NaN;
            this.heightLine = double.NaN;
            #endregion
        }

        /// <summary>
        /// Gets or sets the limit in number of lines applicable if AutoSize is set to EditorAutoSizeOption.TextChanges on iOS.
        /// This functionality is provided by default on Android and cannot be changed.
        /// </summary>
        public int AutoSizeLimit
        {
            get
            {
                return (int)this.GetValue(AutoSizeLimitProperty);
            }
            set
            {
                if (value < 0)
                {
                    value = 0;
                }

                this.SetValue(AutoSizeLimitProperty, value);
            }
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {

            #region Android specific
            if (Device.RuntimePlatform == Device.Android)
            {
                // On Android the measure uses the current width instead of the offered width
                // constraint.
                widthConstraint = this.Width;
            }
            #endregion

            var editorSize = base.OnMeasure(widthConstraint, heightConstraint);

            #region iOS specific

            // Addresses https://github.com/xamarin/Xamarin.Forms/issues/3267
            if (Device.RuntimePlatform == Device.iOS && this.AutoSize == EditorAutoSizeOption.TextChanges)
            {
                // Check for a limit in the number of lines to expand to
                if (this.AutoSizeLimit > 0 && !double.IsNaN(this.height) && !double.IsNaN(this.heightLine))
                {
                    // If the first allocated height is 40, the line height is 20 and the limit is
                    // 4 lines, this gives 40 + 20 * 3 = 100.
                    var limitHeight = this.height + (this.heightLine * (this.AutoSizeLimit - 1));
                    if (!double.IsNaN(limitHeight))
                    {
                        var request = editorSize.Request;
                        if (request.Height > limitHeight)
                        {
                            // Request and Minimum are both capped so the editor stops growing past
                            // the limit. The measured width is kept.
                            request = new Size(editorSize.Minimum.Width, limitHeight);
                            editorSize.Request = request;
                            editorSize.Minimum = request;
                        }
                    }
                }
            }
            #endregion
            return editorSize;

        }

        /// <summary>
        /// Called when the Editor has been allocated a size by the layout cycle.
        /// </summary>
        /// <param name="width">Final width assigned to the element.</param>
        /// <param name="height">Final height assigned to the element.</param>
        protected override void OnSizeAllocated(double width, double height)
        {

            base.OnSizeAllocated(width, height);

            #region iOS specific
            // This is measured only on the first allocation. Later size or font changes do not
            // update the stored heights.
            if (Device.RuntimePlatform == Device.iOS && double.IsNaN(this.height))
            {
                var heightOneLine = Graphics.Graphics.Instance.MeasureTextHeight(" ", width, this.FontSize);
                // The line height is the two-line height minus the one-line height, for example 38
                // - 19 = 19.
                var heightTextWithTwoLines = Graphics.Graphics.Instance.MeasureTextHeight(" " + System.Environment.NewLine + " ", width, this.FontSize);

                // Store the height of one line
                this.height = height;

                // Store the height for one line to the line height
                this.heightLine = heightTextWithTwoLines - heightOneLine;
            }
            #endregion

        }
    }
}
