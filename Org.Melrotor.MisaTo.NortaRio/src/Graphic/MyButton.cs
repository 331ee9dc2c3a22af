/*
 * Shows one of up to four images on a flat button, according to mouse, press and focus state. Each
 * state event sets its flag and calls showState, which picks the image and passes it to the base
 * property.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Org.Melrotor.MisaTo.NortaRio.Graphic
{
    /// <summary>
    /// A flat button drawn with one image for each state: BackgroundImage at rest,
    /// BackgroundImage2 under the mouse, BackgroundImage3 with the focus, BackgroundImage4 pressed.
    /// </summary>
    public class MyButton : Button
    {
        /// <summary>
        /// Kept apart from the base property, which holds the image on screen; used when no state
        /// image applies.
        /// </summary>
        private Image image1;
        private bool mouseOver;
        private bool pressed;

        public Image BackgroundImage2 { get; set; }
        public Image BackgroundImage3 { get; set; }
        public Image BackgroundImage4 { get; set; }

        public MyButton()
        {
            // A borderless button with transparent hover and press colours lets the images alone
            // show the state.
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = 0;
            FlatAppearance.MouseOverBackColor = Color.Transparent;
            FlatAppearance.MouseDownBackColor = Color.Transparent;
            BackgroundImageLayout = ImageLayout.Stretch;
        }

        public override Image BackgroundImage
        {
            // Returns the image on screen, which may be a state image rather than the one last
            // set.
            get { return base.BackgroundImage; }
            set { image1 = value; showState(); }
        }

        private void showState()
        {
            Image img = image1;
            // Pressed comes first, then hover, then focus. A null state image falls through: when
            // pressed with BackgroundImage4 null and the mouse over the button, BackgroundImage2
            // is shown.
            if (pressed && BackgroundImage4 != null) img = BackgroundImage4;
            else if (mouseOver && BackgroundImage2 != null) img = BackgroundImage2;
            else if (Focused && BackgroundImage3 != null) img = BackgroundImage3;
            if (base.BackgroundImage != img)
                base.BackgroundImage = img;
        }

        protected override void OnMouseEnter(EventArgs e) { mouseOver = true; showState(); base.OnMouseEnter(e); }
        /// <summary>
        /// If the mouse leaves while the button is pressed, pressed stays true and the pressed
        /// image remains until mouse up.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e) { mouseOver = false; showState(); base.OnMouseLeave(e); }
        protected override void OnMouseDown(MouseEventArgs e) { pressed = true; showState(); base.OnMouseDown(e); }
        protected override void OnMouseUp(MouseEventArgs e) { pressed = false; showState(); base.OnMouseUp(e); }
        protected override void OnGotFocus(EventArgs e) { showState(); base.OnGotFocus(e); }
        protected override void OnLostFocus(EventArgs e) { showState(); base.OnLostFocus(e); }
    }
}
