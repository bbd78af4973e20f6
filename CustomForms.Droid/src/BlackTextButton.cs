/*
 * A Button whose text color is set to black when it is constructed.
 */
using Android.Content;
using Android.Graphics;
using Android.Widget;

namespace CustomForms.Droid
{
    public class BlackTextButton : Button
    {
        public BlackTextButton(Context context) : base(context)
        {
            SetTextColor(Color.Black);
        }
    }
}
