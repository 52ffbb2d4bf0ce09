/*
 * Paints a flat, borderless button whose background is one of three images chosen from two private
 * flags, one for pressed and one for mouse-over. Mouse down and up set the pressed flag, and mouse
 * enter and leave set the hover flag. Each change calls OnBackgroundImageChanged, which copies the
 * image picked by the BackgroundImage getter into the base control's property so that it is the
 * one drawn. Focus cues are never shown. A click runs ClickedCallback before the normal Click
 * event.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace winboingo
{
    /// <summary>
    /// This removes the focus cues and custom paints the button with
    /// 3 states: Idle, Mouseover, Depressed.
    /// </summary>
    public sealed class DraviniaButton : Button
    {
        /// <summary>
        /// Defaults to an empty delegate so OnClick can call it without a null check.
        /// </summary>
        internal Program.ZeroAction ClickedCallback = () => {};

        public DraviniaButton()
        {
            BaseImage = Properties.Resources.Normal;
            DepressedImage = Properties.Resources.Depressed;
            MouseOverImage = Properties.Resources.Mouseover;
            BackgroundImageLayout = ImageLayout.Stretch;
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = 0;
            ForeColor = Color.White;
            FlatAppearance.MouseOverBackColor = Color.Transparent;
            FlatAppearance.MouseDownBackColor = Color.Transparent;
            FlatAppearance.CheckedBackColor = Color.Transparent;
        }

        /// <summary>
        /// Write-only; passing false clears the Selectable style, which stops the button from
        /// taking focus.
        /// </summary>
        public bool Selectable
        {
            set { SetStyle(ControlStyles.Selectable, value); }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Image BaseImage { get; set; }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Image DepressedImage { get; set; }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Image MouseOverImage { get; set; }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override Image BackgroundImage
        {
            // Pressed takes priority over hover: with both flags true the depressed image is
            // returned, and with neither the base image is returned.
            get { return Pressed ? DepressedImage : MouseIn ? MouseOverImage : BaseImage; }
            set { base.BackgroundImage = BackgroundImage; }
        }

        // Mono paints the image that the base control holds
        protected override void OnBackgroundImageChanged(EventArgs e)
        {
            // Copies the image picked by the getter into the base property, so the stored image
            // follows the current pressed and hover state.
            base.BackgroundImage = BackgroundImage;
            base.OnBackgroundImageChanged(e);
        }

        protected override bool ShowFocusCues
        {
            get { return false; }
        }

        private bool PressedValue;
        private bool Pressed
        {
            get { return PressedValue; }
            // Setting the flag refreshes the stored image at once, so the depressed look appears
            // on mouse down and goes away on mouse up.
            set { PressedValue = value; OnBackgroundImageChanged(new EventArgs()); }
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            BackgroundImage = BaseImage;
            base.OnVisibleChanged(e);
        }

        protected override void OnMouseDown(MouseEventArgs mevent)
        {
            // The base handler runs first, and then the flag is set and the image refreshed.
            base.OnMouseDown(mevent);
            Pressed = true;
        }

        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            base.OnMouseUp(mevent);
            Pressed = false;
        }

        protected override void OnClick(EventArgs e)
        {
            // The callback runs before base.OnClick raises Click, so it finishes before any Click
            // handlers run.
            ClickedCallback();
            base.OnClick(e);
        }

        private bool MouseIn;

        protected override void OnMouseEnter(EventArgs e)
        {
            // The flag is set before the refresh so that the getter returns the hover image.
            MouseIn = true;
            OnBackgroundImageChanged(new EventArgs());
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            MouseIn = false;
            OnBackgroundImageChanged(new EventArgs());
            base.OnMouseLeave(e);
        }
    }
}
