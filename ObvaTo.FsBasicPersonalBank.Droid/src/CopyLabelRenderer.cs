/*
 * Makes a CopyLabel copy its text to the clipboard when the native view is long-pressed or tapped
 * twice in quick succession. The copying itself is left to the shared control.
 */
using System;
using Android.Content;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Application = Android.App.Application;

[assembly: ExportRenderer(typeof(ObvaTo.VelneLin.Controls.CopyLabel), typeof(ObvaTo.FsBasicPersonalBank.Droid.CopyLabelRenderer))]

namespace ObvaTo.FsBasicPersonalBank.Droid
{
    public class CopyLabelRenderer : LabelRenderer
    {
        private DateTime _dtLast = DateTime.MinValue;

        public CopyLabelRenderer(Context context)
            : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            if (Control == null)
                return;

            // Handlers are detached from the old element before being attached again, so a reused
            // renderer does not copy twice per gesture.
            if (e.OldElement != null)
            {
                Control.LongClick -= PressLongCopy;
                Control.Click -= PressDoubleTapCopy;
            }

            if (e.NewElement is ObvaTo.VelneLin.Controls.CopyLabel) 
            {
                Control.LongClick += PressLongCopy;
                Control.Click += PressDoubleTapCopy;
            }
        }

        private void PressLongCopy(object sender, global::Android.Views.View.LongClickEventArgs e)
        {
            (Element as ObvaTo.VelneLin.Controls.CopyLabel)?.CopyToClipboard();
        }

        private void PressDoubleTapCopy(object sender, EventArgs e)
        {
            var dt = DateTime.Now;
            var tm = dt - _dtLast;
            // Each click is compared with the one before it. With clicks at 0, 300 and 600 ms, the
            // first sees MinValue and is skipped, while the second and third each copy because the
            // gap is 300 ms.
            if (tm.TotalMilliseconds < 500)
            {
                (Element as ObvaTo.VelneLin.Controls.CopyLabel)?.CopyToClipboard();
            }

            _dtLast = dt;
        }
    }
}
