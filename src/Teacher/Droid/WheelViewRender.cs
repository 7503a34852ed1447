/*
 * Connects the Forms WheelView to the native Com.Reot.Control.Wheelview.WheelView. On each element
 * change the native control is created once and reused. Every property is then pushed to it, and
 * this renderer becomes its selection listener. Later property changes push only the property that
 * changed. A native selection comes back through OnItemSelected and is raised on the Forms element
 * by index.
 */
using System.Linq;
using Android.Content;
using Android.Views;
using RaldeVik.Teacher.Control;
using Xamarin.Forms.Platform.Android;
using Android.Runtime;
using System.Collections.Generic;
using System.ComponentModel;

[assembly: Xamarin.Forms.ExportRenderer(typeof(WheelView), typeof(RaldeVik.Teacher.Droid.WheelViewRender))]
namespace RaldeVik.Teacher.Droid
{
    public class WheelViewRender : ViewRenderer<WheelView, Com.Reot.Control.Wheelview.WheelView>, Com.Reot.Control.Wheelview.IOnItemSelectedListener
    {

        public WheelViewRender(Context context) : base(context)
        {

        }

        /// <summary>
        /// The native wheel's selected index is passed unchanged to the element's RaiseOnSeleted.
        /// </summary>
        public void OnItemSelected(int index)
        {
            Element.RaiseOnSeleted(index);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WheelView> e)
        {
            base.OnElementChanged(e);

            // The native control is created only once and is reused when the Forms element is
            // replaced.
            if (Control == null)
            {
                SetNativeControl(new Com.Reot.Control.Wheelview.WheelView(Context));
            }
            if (e.NewElement != null)
            {
                // Items go first, so the selected index that follows is applied to the new list.
                SetItems();
                SetSelectedColor();
                SetUnselectedColor();
                SetSelectedIndex();
                SetVisible();
                SetFontSize();
                // The listener is set after all properties are applied.
                Control.SetListener(this);
            }
            else
            {
                // With no new element, the listener is removed so native selections no longer call
                // into an element.
                Control.SetListener(null);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Each branch pushes just the one changed property and returns; names that match no
            // branch are ignored.
            if (e.PropertyName == WheelView.ItemsSourceProperty.PropertyName)
            {
                SetItems();
                return;
            }
            else if (e.PropertyName == WheelView.SelectedColorProperty.PropertyName)
            {
                SetSelectedColor();
                return;
            }
            else if (e.PropertyName == WheelView.UnSelectedColorProperty.PropertyName)
            {
                SetUnselectedColor();
                return;
            }
            else if (e.PropertyName == WheelView.FontSizeProperty.PropertyName)
            {
                SetFontSize();
                return;
            }
            else if (e.PropertyName == WheelView.SelectedIndexProperty.PropertyName)
            {
                SetSelectedIndex();
                return;
            }
            else if (e.PropertyName == WheelView.IsVisibleProperty.PropertyName)
            {
                SetVisible();
            }
        }

        private void SetItems()
        {
            // A null ItemsSource gives the wheel one empty-string item, so the native control
            // always gets a list.
            if (Element.ItemsSource == null)
                Control.SetItems(new List<string> { string.Empty });
            else
                Control.SetItems(Element.ItemsSource.Select(x => x.ToString()).ToList());
        }
        private void SetSelectedColor()
        {
            // The Forms colour is converted to an Android colour and then to the packed ARGB int
            // the native wheel takes.
            Control.SetCenterTextColor(Element.SelectedColor.ToAndroid().ToArgb());
        }
        private void SetFontSize()
        {
            // FontSize is narrowed to float and passed as is, with no unit conversion.
            Control.SetTextSize((float)Element.FontSize);
        }
        private void SetUnselectedColor()
        {
            Control.SetOuterTextColor(Element.UnSelectedColor.ToAndroid().ToArgb());
        }
        private void SetSelectedIndex()
        {
            // SelectedIndex is passed to the native wheel as given, with no range check here.
            Control.SetCurrentPosition(Element.SelectedIndex);
        }
        private void SetVisible()
        {
            // Invisible hides the wheel but keeps its layout space, unlike Gone.
            Control.Visibility = Element.IsVisible ? ViewStates.Visible : ViewStates.Invisible;
        }
    }
}
