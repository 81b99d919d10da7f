/*
 * Turns an Image inside an MR.Gestures ContentView into a paged, zoomable viewer over byte-array
 * pages. Attach hooks the image's PropertyChanged event and the control's gestures, and Detach
 * unhooks them and disposes the current stream. A page change runs in two halves: ShowPage
 * animates the old image out and then loads the new bytes, and Image_PropertyChanged animates the
 * new image in once it has finished loading. Pinch zoom is limited to 1x to 5x, and panning and
 * swipe auto-panning are clamped to the bounds computed by CalculateTranslationMax. Callers set
 * Pages and then call ShowFirstPage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using CALBEREL.SoldeTor.UI.Views;
using MR.Gestures;
using Xamarin.Forms;
using ContentView = MR.Gestures.ContentView;
using Image = Xamarin.Forms.Image;
using Label = Xamarin.Forms.Label;

namespace CALBEREL.SoldeTor.UI.Decorators
{
    public class ImageViewer
    {
        /// <summary>
        /// Direction of the page change in progress. It is written by ShowPage and read by the
        /// slide-in animation, which mirrors the slide-out.
        /// </summary>
        private Direction direction;
        private Image image;
        private ContentView imageControl;
        /// <summary>
        /// Set just before a new source is assigned, so that only the load started by ShowPage
        /// triggers the entry animation.
        /// </summary>
        private bool imageIsLoading;
        private Label imagePage;
        /// <summary>
        /// Kept as a field because the ImageSource factory returns this same stream. It is disposed
        /// before the next page loads and on Detach.
        /// </summary>
        private MemoryStream memoryStream;
        /// <summary>
        /// True from the first Pinching event with a scale change until Pinched. While it is true,
        /// panning is ignored.
        /// </summary>
        private bool pinching;
        /// <summary>
        /// Total distance of the last pan. Swipe auto-panning uses it to continue the motion.
        /// </summary>
        private Point totalDistance;
        /// <summary>
        /// Translation at the start of a pinch divided by the scale, so the offset can be rescaled
        /// as the zoom changes.
        /// </summary>
        private double translationX;
        /// <summary>
        /// Half of the amount by which the scaled image overflows the view on that axis. It stays 0
        /// until CalculateTranslationMax runs, which keeps all translation clamped to 0.
        /// </summary>
        private double translationXMax;
        private double translationY;
        private double translationYMax;

        /// <summary>
        /// Resets all state to neutral defaults. Instances are created only through the Attach
        /// overloads.
        /// </summary>
        private ImageViewer()
        {
            direction = Direction.None;
            image = null;
            imageControl = null;
            imageIsLoading = false;
            imagePage = null;
            memoryStream = null;
            pinching = false;
            totalDistance = Point.Zero;
            translationX = 0;
            translationXMax = 0;
            translationY = 0;
            translationYMax = 0;
            CurrentPage = 0;
            CurrentPageImageSize = Size.Zero;
            InterfaceOrientation = InterfaceOrientations.Unknown;
            Pages = null;
        }

        private ImageViewer(Image image, ContentView imageControl, Label imagePage)
            : this()
        {
            // The image and the gesture control are required. The page label is optional, and when
            // it is null no "page x of y" text is shown.
            if (image == null)
                throw new ArgumentNullException(nameof(image));
            if (imageControl == null)
                throw new ArgumentNullException(nameof(imageControl));
            // initialize fields
            this.image = image;
            this.imageControl = imageControl;
            this.imagePage = imagePage;
            // set image defaults
            this.image.Opacity = 0;
            // attach events
            this.image.PropertyChanged += Image_PropertyChanged;
            // attach gesture recognizers
            this.imageControl.DoubleTapped += ImageControl_DoubleTapped;
            this.imageControl.Down += ImageControl_Down;
            this.imageControl.Panning += ImageControl_Panning;
            this.imageControl.Pinched += ImageControl_Pinched;
            this.imageControl.Pinching += ImageControl_Pinching;
            this.imageControl.Swiped += ImageControl_Swiped;
        }

        /// <summary>
        /// Decides how swipe auto-panning weights the X and Y distances. Unknown gives no offset,
        /// so a swipe then only clamps the current position.
        /// </summary>
        public InterfaceOrientations InterfaceOrientation { get; set; }

        public int CurrentPage { get; private set; }

        /// <summary>
        /// Returns null when there are no pages, otherwise the bytes at CurrentPage.
        /// </summary>
        public byte[] CurrentPageImageData
        {
            get
            {
                if ((Pages == null) || Pages.Count.Equals(0))
                    return null;
                else
                    return Pages[CurrentPage];
            }
        }

        /// <summary>
        /// Pixel size read from the current page's stream. It is used for the aspect-fit
        /// calculation.
        /// </summary>
        public Size CurrentPageImageSize { get; private set; }

        public List<byte[]> Pages { get; set; }

        public static ImageViewer Attach(Image image,
                                         ContentView imageControl)
        {
            return new ImageViewer(image,
                                   imageControl,
                                   null);
        }

        public static ImageViewer Attach(Image image,
                                         ContentView imageControl,
                                         Label imagePage)
        {
            return new ImageViewer(image,
                                   imageControl,
                                   imagePage);
        }

        /// <summary>
        /// First fits the image inside the view while keeping its aspect ratio, then sets each max
        /// to half of the scaled overflow. Example: a 400x800 view and a 1000x500 image fit to
        /// 400x200. At scale 2 that is 800x400, so translationXMax=(800-400)/2=200 and
        /// translationYMax=0.
        /// </summary>
        private void CalculateTranslationMax(double viewWidth,
                                             double viewHeight)
        {
            var imageWidth = viewWidth;
            var imageHeight = (CurrentPageImageSize.Height * viewWidth) / CurrentPageImageSize.Width;
            // If fitting to the full width makes the image too tall, it is fitted to the full
            // height instead.
            if (imageHeight > viewHeight)
            {
                imageWidth = (CurrentPageImageSize.Width * viewHeight) / CurrentPageImageSize.Height;
                imageHeight = viewHeight;
            }
            // translation x
            if ((imageWidth * image.Scale) > viewWidth)
                translationXMax = ((imageWidth * image.Scale) - viewWidth) / 2;
            else
                translationXMax = 0;
            // translation y
            if ((imageHeight * image.Scale) > viewHeight)
                translationYMax = ((imageHeight * image.Scale) - viewHeight) / 2;
            else
                translationYMax = 0;
        }

        public void Detach()
        {
            // Each unsubscribe runs in its own try, so one failure does not skip the remaining
            // ones.
            Dispose();
            // detach events
            try { image.PropertyChanged -= Image_PropertyChanged; } catch { }
            // detach gesture recognizers
            try { imageControl.DoubleTapped -= ImageControl_DoubleTapped; } catch { }
            try { imageControl.Down -= ImageControl_Down; } catch { }
            try { imageControl.Panning -= ImageControl_Panning; } catch { }
            try { imageControl.Pinched -= ImageControl_Pinched; } catch { }
            try { imageControl.Pinching -= ImageControl_Pinching; } catch { }
            try { imageControl.Swiped -= ImageControl_Swiped; } catch { }
        }

        private void Dispose()
        {
            try { memoryStream?.Dispose(); } catch { }
        }

        /// <summary>
        /// Clamps both values into ±max, using whatever the last CalculateTranslationMax produced.
        /// The ref parameters shadow the fields of the same name.
        /// </summary>
        private void LimitTranslation(ref double translationX,
                                      ref double translationY)
        {
            if (translationX < -translationXMax)
                translationX = -translationXMax;
            if (translationX > translationXMax)
                translationX = translationXMax;
            if (translationY < -translationYMax)
                translationY = -translationYMax;
            if (translationY > translationYMax)
                translationY = translationYMax;
        }

        /// <summary>
        /// Animates from the current scale and offsets back to scale 1 with no offset, at a 16 ms
        /// frame interval.
        /// </summary>
        public void ShowDefaultLayoutFit()
        {
            var translationScale = image.Scale - 1;
            var currentTranslationX = image.TranslationX;
            var currentTranslationY = image.TranslationY;
            var animation = new Animation((value) =>
            {
                image.Scale = 1 + (translationScale * (1 - value));
                image.TranslationX = currentTranslationX * (1 - value);
                image.TranslationY = currentTranslationY * (1 - value);
            });
            animation.Commit(image,
                             nameof(ShowDefaultLayoutFit),
                             16,
                             Base.UI.ANIMATION_GENERAL_LENGTH,
                             Easing.CubicOut);
        }

        /// <summary>
        /// Animates the scale from 1 to 2. The callers only reach this when the image is unzoomed
        /// and centred. The pan bounds are computed in the finished callback, because they depend
        /// on the final scale and on the view size taken from the tap.
        /// </summary>
        public void ShowDefaultLayoutZoomed(TapEventArgs e)
        {
            var animation = new Animation((value) =>
            {
                image.Scale = 1 + value;
            });
            animation.Commit(image,
                             nameof(ShowDefaultLayoutZoomed),
                             16,
                             Base.UI.ANIMATION_GENERAL_LENGTH,
                             Easing.CubicOut,
                             (p1, p2) =>
                             {
                                 CalculateTranslationMax(e.ViewPosition.Width,
                                                         e.ViewPosition.Height);
                             });
        }

        /// <summary>
        /// Records the target page and direction, updates the 1-based page label, resets the zoom
        /// and offset, and animates the current image out. It fades for None and slides one control
        /// width left or right otherwise. The new page is loaded only after the outgoing animation
        /// finishes.
        /// </summary>
        private void ShowPage(int page,
                              Direction direction)
        {
            CurrentPage = page;
            this.direction = direction;
            if (imagePage != null)
            {
                // With a single page the label is cleared instead of showing "1 of 1".
                if (Pages?.Count > 1)
                    imagePage.Text = string.Format(SoldeTor.Localization.Texts.Page,
                                                   CurrentPage + 1,
                                                   Pages.Count);
                else
                    imagePage.Text = string.Empty;
            }
            // The transforms are reset first, so the outgoing animation starts from the unzoomed,
            // centred position.
            image.Scale = 1;
            image.TranslationX = 0;
            image.TranslationY = 0;
            var animation = new Animation((value) =>
            {
                if (direction == Direction.None)
                    image.Opacity = 1 - value;
                else if (direction == Direction.Left)
                    image.TranslationX = -imageControl.Width * value;
                else if (direction == Direction.Right)
                    image.TranslationX = imageControl.Width * value;
            });
            animation.Commit(image,
                             nameof(ShowPage),
                             16,
                             Base.UI.ANIMATION_GENERAL_LENGTH,
                             Easing.CubicOut,
                             (p1, p2) =>
                             {
                                 // The previous stream is released before it is replaced. The new
                                 // stream both supplies the size and backs the ImageSource.
                                 Dispose();
                                 memoryStream = new MemoryStream(Pages[page]);
                                 CurrentPageImageSize = SoldeTor.Graphics.Graphics.Instance.GetPictureSize(memoryStream);
                                 // Set before Source changes, so the IsLoading transition caused
                                 // by this assignment starts the entry animation.
                                 imageIsLoading = true;
                                 image.Source = ImageSource.FromStream(() => { return memoryStream; });
                             });
        }

        public void ShowFirstPage()
        {
            // Does nothing when Pages is null or empty.
            if (Pages?.Count > 0)
                ShowPage(0,
                         Direction.None);
        }

        public void ShowNextPage()
        {
            // Requires at least two pages. The index wraps, so with 3 pages index 2 goes to 0, and
            // the old image slides out to the left.
            if (Pages?.Count > 1)
            {
                if (++CurrentPage >= Pages.Count)
                    CurrentPage = 0;
                ShowPage(CurrentPage,
                         Direction.Left);
            }
        }

        public void ShowPreviousPage()
        {
            if (Pages?.Count > 1)
            {
                // Wraps from index 0 to the last page. The old image slides out to the right.
                if (--CurrentPage < 0)
                    CurrentPage = Pages.Count - 1;
                ShowPage(CurrentPage,
                         Direction.Right);
            }
        }

        private void Image_PropertyChanged(object sender,
                                           PropertyChangedEventArgs e)
        {
            // Reacts only to the IsLoading property, and only once per ShowPage, when a load that
            // ShowPage started has finished.
            if (e?.PropertyName?.Equals("IsLoading", StringComparison.CurrentCultureIgnoreCase) == true)
            {
                if (imageIsLoading &&
                    !image.IsLoading)
                {
                    imageIsLoading = false;
                    // The animation is posted to the main thread because the property change may
                    // be raised elsewhere.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var animation = new Animation((value) =>
                        {
                            // Mirrors the outgoing animation. After a left slide-out to -Width,
                            // the new image enters from +Width and settles at 0. After a fade-out,
                            // it fades back in.
                            if (direction == Direction.None)
                                image.Opacity = value;
                            else if (direction == Direction.Left)
                                image.TranslationX = imageControl.Width * (1 - value);
                            else if (direction == Direction.Right)
                                image.TranslationX = -imageControl.Width * (1 - value);
                        });
                        animation.Commit(image,
                                         "ImageLoaded",
                                         16,
                                         Base.UI.ANIMATION_GENERAL_LENGTH,
                                         Easing.CubicOut);
                    });
                }
            }
        }

        protected void ImageControl_DoubleTapped(object sender,
                                                 TapEventArgs e)
        {
            // Any zoom or offset counts as "zoomed" and toggles back to the fitted layout.
            // Otherwise the double tap zooms in.
            if ((image.Scale > 1) ||
                !image.TranslationX.Equals(0) ||
                !image.TranslationY.Equals(0))
            {
                ShowDefaultLayoutFit();
            }
            else
            {
                ShowDefaultLayoutZoomed(e);
            }
        }

        protected void ImageControl_Down(object sender,
                                         DownUpEventArgs e)
        {
            // A new touch stops any running auto-pan, so the finger takes over from the momentum
            // animation.
            try
            {
                if (image.AnimationIsRunning("AutoPanning"))
                    image.AbortAnimation("AutoPanning");
            }
            catch
            {
            }
        }

        protected void ImageControl_Panning(object sender,
                                            PanEventArgs e)
        {
            // Panning is ignored during a pinch and at scale 1, where the bounds would clamp
            // everything to 0 anyway.
            if (!pinching)
            {
                if (!image.Scale.Equals(1))
                {
                    if (!e.DeltaDistance.IsEmpty)
                    {
                        // Stored for Swiped, which uses the last pan's total to set the auto-pan
                        // distance.
                        totalDistance = e.TotalDistance;
                        var x = image.TranslationX + e.DeltaDistance.X;
                        var y = image.TranslationY + e.DeltaDistance.Y;
                        LimitTranslation(ref x,
                                         ref y);
                        image.TranslationX = x;
                        image.TranslationY = y;
                    }
                }
            }
        }

        protected void ImageControl_Pinched(object sender,
                                            PinchEventArgs e)
        {
            // Runs once at the end of a pinch. It recomputes the bounds for the new scale and, if
            // the image now sits outside them, animates it back in.
            if (pinching)
            {
                pinching = false;
                // calculate total translation max
                CalculateTranslationMax(e.ViewPosition.Width,
                                        e.ViewPosition.Height);
                var currentTranslationX = image.TranslationX;
                var currentTranslationY = image.TranslationY;
                LimitTranslation(ref currentTranslationX,
                                 ref currentTranslationY);
                if (!currentTranslationX.Equals(image.TranslationX) ||
                    !currentTranslationY.Equals(image.TranslationY))
                {
                    var offsetTranslationX = image.TranslationX - currentTranslationX;
                    var offsetTranslationY = image.TranslationY - currentTranslationY;
                    var animation = new Animation((value) =>
                    {
                        image.TranslationX = currentTranslationX + (offsetTranslationX * (1 - value));
                        image.TranslationY = currentTranslationY + (offsetTranslationY * (1 - value));
                    });
                    // Uses the AutoPanning name so that a later Down can abort this animation.
                    animation.Commit(image,
                                     "AutoPanning",
                                     16,
                                     Base.UI.ANIMATION_GENERAL_LENGTH,
                                     Easing.CubicOut);
                }
            }
        }

        protected void ImageControl_Pinching(object sender,
                                             PinchEventArgs e)
        {
            if (!e.DeltaScale.Equals(0))
            {
                // The offset is normalised once, at the start of the pinch. Example: TranslationX
                // 100 at scale 2 is stored as 50, and pinching to scale 3 gives 150, so the same
                // point stays in view.
                if (!pinching)
                {
                    pinching = true;
                    translationX = image.TranslationX / image.Scale;
                    translationY = image.TranslationY / image.Scale;
                }
                // Scale is the current scale times the pinch delta, clamped to 1 to 5. A delta of
                // 0.5 at scale 1.5 therefore gives 1, not 0.75.
                var scale = Math.Min(5,
                                     Math.Max(1,
                                              image.Scale * e.DeltaScale));
                image.Scale = scale;
                image.TranslationX = translationX * scale;
                image.TranslationY = translationY * scale;
            }
        }

        protected void ImageControl_Swiped(object sender,
                                           SwipeEventArgs e)
        {
            // A page turn happens only when the image is not panned horizontally, or rests exactly
            // at a horizontal edge. Otherwise the swipe continues the pan.
            if (image.TranslationX.Equals(0) ||
                Math.Abs(image.TranslationX).Equals(Math.Abs(translationXMax)))
            {
                if ((e.Direction == Direction.Left) ||
                    (e.Direction == Direction.Right))
                {
                    switch (e.Direction)
                    {
                        case Direction.Left:
                            ShowNextPage();
                            break;
                        case Direction.Right:
                            ShowPreviousPage();
                            break;
                    }
                }
            }
            else
            {
                // auto panning
                var currentTranslationX = image.TranslationX;
                var currentTranslationY = image.TranslationY;
                double offsetX = 0;
                double offsetY = 0;
                // The auto-pan distance is the last pan total times the scale. Landscape halves
                // the X part and Portrait halves the Y part, Square keeps both full, and Unknown
                // leaves both at 0.
                switch (InterfaceOrientation)
                {
                    case InterfaceOrientations.Landscape:
                        offsetX = (totalDistance.X * image.Scale) / 2;
                        offsetY = totalDistance.Y * image.Scale;
                        break;
                    case InterfaceOrientations.Portrait:
                        offsetX = totalDistance.X * image.Scale;
                        offsetY = (totalDistance.Y * image.Scale) / 2;
                        break;
                    case InterfaceOrientations.Square:
                        offsetX = totalDistance.X * image.Scale;
                        offsetY = totalDistance.Y * image.Scale;
                        break;
                }
                // Every frame is clamped, so the momentum stops at the image edge instead of
                // overshooting.
                var animation = new Animation((value) =>
                {
                    var x = currentTranslationX + (offsetX * value);
                    var y = currentTranslationY + (offsetY * value);
                    LimitTranslation(ref x,
                                     ref y);
                    image.TranslationX = x;
                    image.TranslationY = y;
                });
                animation.Commit(image,
                                 "AutoPanning",
                                 16,
                                 Base.UI.ANIMATION_AUTOPANNING_LENGTH,
                                 Easing.CubicOut);
            }
        }
    }
}
