using System.Windows;

namespace KneeboardBuilder.Views
{
    /// <summary>
    /// A small box shown from the tray icon with a line of text.
    /// </summary>
    public partial class FancyBalloon
    {
        public static readonly DependencyProperty BalloonTextProperty =
            DependencyProperty.Register("BalloonText", typeof(string), typeof(FancyBalloon), new PropertyMetadata(string.Empty));

        public string BalloonText
        {
            get { return (string)GetValue(BalloonTextProperty); }
            set { SetValue(BalloonTextProperty, value); }
        }

        public FancyBalloon()
        {
            InitializeComponent();
        }
    }
}
