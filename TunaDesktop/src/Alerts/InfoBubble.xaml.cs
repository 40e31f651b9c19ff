using System.Windows;

namespace TunaDesktop.Alerts
{
    /// <summary>
    /// A small borderless window showing one status message next to the status indicator.
    /// </summary>
    public partial class InfoBubble
    {
        public enum BubbleType
        {
            Top,
            Bottom
        }

        private BubbleType type;

        public InfoBubble(BubbleType type, double left, double top)
        {
            InitializeComponent();
            Type = type;
            Left = left;
            Top = top;
        }

        public string InfoMessage
        {
            get { return messageText.Text; }
            set { messageText.Text = value; }
        }

        /// <summary>
        /// Top: the bubble is above the point it refers to; Bottom: below it.
        /// </summary>
        public BubbleType Type
        {
            get { return type; }
            set
            {
                type = value;
                pointerDown.Visibility = type == BubbleType.Top ? Visibility.Visible : Visibility.Collapsed;
                pointerUp.Visibility = type == BubbleType.Bottom ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
