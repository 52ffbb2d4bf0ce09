using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace CaldeRia
{
    /// <summary>
    /// A WPF image control that also plays animated System.Drawing.Image's (i.e. animated GIFs)
    /// </summary>
    public class AnimatedGIFControl : System.Windows.Controls.Image
    {
        #region Private Fields

        private Bitmap _bitmap; // Local bitmap member to cache image resource
        private BitmapSource _bitmapSource;

        public delegate void FrameUpdatedEventHandler();

        #endregion

        #region Public Methods

        /// <summary>
        /// Starts the animation
        /// </summary>
        public void StartAnimation()
        {
            // _bitmap is only assigned in the Loaded handler, so call this after the control has
            // loaded. ImageAnimator then raises OnFrameChanged on its own timer thread.
            ImageAnimator.Animate(_bitmap, OnFrameChanged);
        }

        /// <summary>
        /// Stops the animation
        /// </summary>
        public void StopAnimation()
        {
            // Unregisters the same handler that was passed to Animate.
            ImageAnimator.StopAnimate(_bitmap, OnFrameChanged);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The GifBitmap to display
        /// </summary>
        public Bitmap GifSource { get; set; }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Handlers are attached once here, so every later Loaded re-reads GifSource and every
        /// Unloaded stops the animation.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            Loaded += AnimatedGIFControl_Loaded;
            Unloaded += AnimatedGIFControl_Unloaded;            
        }

        #endregion
        
        #region Event Handlers

        private void AnimatedGIFControl_Loaded(object sender, RoutedEventArgs e)
        {
            // GifSource is read only on load. Changing it afterwards has no effect until the next
            // Loaded.
            _bitmap = GifSource;            
            // Sizes the control to the bitmap's pixel dimensions.
            Width = _bitmap.Width;
            Height = _bitmap.Height;
            _bitmapSource = GetBitmapSource();
            Source = _bitmapSource;
        }

        private void AnimatedGIFControl_Unloaded(object sender, RoutedEventArgs e)
        {
            StopAnimation();
        }

        private void OnFrameChanged(object sender, EventArgs e)
        {
            // Frame changes arrive off the UI thread. Source can only be set on the dispatcher
            // thread, so the update is posted there.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new FrameUpdatedEventHandler(FrameUpdatedCallback));
        }

        private void FrameUpdatedCallback()
        {
            // Advances the bitmap to its current frame before its pixels are copied.
            ImageAnimator.UpdateFrames();

            if (_bitmapSource != null)
            {
                _bitmapSource.Freeze();
            }

            _bitmapSource = GetBitmapSource();
            Source = _bitmapSource;
            InvalidateVisual();
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Converts a System.Drawing.Bitmap into a WPF BitmapSource.
        /// </summary>
        /// <remarks>
        /// Uses GDI function DeleteObject to free system resources because Image.Dispose fails to do so.
        /// </remarks>
        private BitmapSource GetBitmapSource()
        {
            IntPtr handle = IntPtr.Zero;

            try
            {
                // GetHbitmap makes a new GDI bitmap on every call. The finally deletes it even if
                // the conversion throws.
                handle = _bitmap.GetHbitmap();
                // Int32Rect.Empty converts the whole bitmap.
                _bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(handle, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());                
            }
            finally
            {
                if (handle != IntPtr.Zero)
                {
                    DeleteObject(handle);
                }
            }            
            return _bitmapSource;
        }

        /// <summary>
        /// Delete a GDI object
        /// </summary>
        /// <param name="hObject">The pointer to the GDI object to be deleted</param>
        [DllImport("gdi32.dll", EntryPoint = "DeleteObject", CharSet = CharSet.Auto, SetLastError = true)]
        [return: MarshalAsAttribute(UnmanagedType.Bool)]
        private static extern bool DeleteObject(IntPtr hObject);
        #endregion
    }
}
