using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Pelreria.Base.UI.Controls
{
    /// <summary>
    /// Hosts the current page. With Transition "Normal" a new page fades in; any other value
    /// shows it at once.
    /// </summary>
    public class PageTransitionControl : ContentControl
    {
        public static readonly DependencyProperty TransitionProperty =
            DependencyProperty.Register("Transition", typeof(string), typeof(PageTransitionControl), new PropertyMetadata(null));

        public string Transition
        {
            get { return (string)GetValue(TransitionProperty); }
            set { SetValue(TransitionProperty, value); }
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);

            if (Transition == "Normal")
            {
                BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(250)));
            }
        }
    }
}
