/*
 * A user control holding three EQ knobs, which calls Reset on each of them when it gets a
 * double-click.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;


namespace TunaDesktop.Controls
{
    /// <summary>
    /// Interaction logic for TonePanel.xaml
    /// </summary>
    public partial class TonePanel : UserControl
    {
        public TonePanel()
        {
            InitializeComponent();
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a ClickCount of exactly 2 resets the knobs, so single presses and a triple
            // click's third press leave them unchanged.
            if (e.ClickCount == 2)
            {
                lowEqKnob.Reset();
                midEqKnob.Reset();
                highEqKnob.Reset();
            }
        }

    }
}
