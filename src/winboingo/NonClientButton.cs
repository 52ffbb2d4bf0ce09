/*
 * Shows a PictureBox that switches among idle, pressed and hover images as the mouse enters,
 * leaves, presses and releases. Each mouse event sets the image first and then calls the base
 * handler.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace winboingo
{
    /// <summary>
    /// This is a minimal version of DraviniaButton built on a PictureBox
    /// with idle, pressed and hover images.
    /// </summary>
    public sealed class NonClientButton : PictureBox
    {
        private readonly Image Idle;
        private readonly Image Pressed;
        private readonly Image Hover;

        public NonClientButton(Image idle, Image pressed, Image hover)
        {
            Idle = idle;
            Pressed = pressed;
            Hover = hover;
            Image = idle;
            BackColor = Color.Transparent;
            // The control's size comes only from the idle image and is set once, here.
            Size = Idle.Size;
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            Image = Hover;
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            Image = Idle;
            base.OnMouseLeave(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Image = Pressed;
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // After a release the pointer is assumed to still be over the control, so the hover
            // image is shown; a later MouseLeave brings back the idle image.
            Image = Hover;
            base.OnMouseUp(e);
        }
    }
}
