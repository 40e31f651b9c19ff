/*
 * Shows a connection state through visual states and pops up a bubble with status text next to the
 * main window's top-left corner, which a scheduled call hides again. Messages marked long-lived
 * are remembered and shown again when the mouse enters the control. Every bubble change runs
 * through the dispatcher, and each new message cancels pending hides before scheduling its own.
 * The bubble follows the main window as it moves.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using StreamLib.Scheduling;
using TunaDesktop.Alerts;
using TunaDesktop.Controls.MarqueeSearch.SubControls;

namespace TunaDesktop.Controls {
    
    public partial class TunaStatusIndicator : UserControl {
        private readonly InfoBubble infoBubble;
        private readonly SimpleScheduler scheduler = new SimpleScheduler();
        private Status status;
        /// <summary>
        /// Last long-lived message, shown again on hover; while it is null or empty, hovering shows
        /// nothing because ShowMessage skips such text.
        /// </summary>
        private string infoMessage;

        public TunaStatusIndicator() {
            InitializeComponent();

            infoBubble = new InfoBubble(InfoBubble.BubbleType.Top, 0, 0);

            Window mainWindow = Application.Current.MainWindow;
            // Moves the bubble along with the window; PositionInfoBubble returns early while the
            // bubble is not visible.
            mainWindow.LocationChanged += (s, e) => PositionInfoBubble();
            if (!mainWindow.IsLoaded) {
                // Note: We need to wait until the mainWindow has loaded before we use it
                // as the owner of the infoBubble
                RoutedEventHandler handler = null;
                // The handler removes itself, so the owner is assigned only on the first Loaded.
                handler = (s, e) => {
                    mainWindow.Loaded -= handler;
                    infoBubble.Owner = mainWindow;
                };
                mainWindow.Loaded += handler;
            } else {
                infoBubble.Owner = mainWindow;
            }
        }

        /// <summary>
        /// Transient messages are displayed but not stored; a long-lived one replaces the
        /// remembered hover text.
        /// </summary>
        public void ShowStatusMessage(string statusMsg, Priority priority, int duration = 3000) {
            if (priority == Priority.LongLived) {
                infoMessage = statusMsg;
            }

            ShowMessage(statusMsg, duration);
        }

        public void ChangeIndicatorStatus(Status status) {
            this.status = status;

            switch (status) {
                case Status.Connected:
                    VisualStateManager.GoToState(this, "Connected", true);
                    break;
                case Status.Connecting:
                    VisualStateManager.GoToState(this, "Connecting", true);
                    break;
                case Status.Disconnected:
                    VisualStateManager.GoToState(this, "Disconnected", true);
                    break;
            }
        }

        private void OnTunaMouseEnter(object sender, MouseEventArgs e) {
            ShowMessage(infoMessage, 3000);
        }

        private void OnTunaMouseLeave(object sender, MouseEventArgs e) {
            
        }

        private void ShowMessage(string msg, int duration) {
            this.Dispatcher.InvokeOrExecute(() => {
                // Text equal to what is already shown is ignored, so hovering again during a
                // long-lived message neither restarts the hide timer nor repositions the bubble.
                if (!string.IsNullOrEmpty(msg) && msg != infoBubble.InfoMessage) {
                    infoBubble.InfoMessage = msg;
                    infoBubble.Visibility = Visibility.Visible;
                    // Forces layout so ActualHeight reflects the new text before
                    // PositionInfoBubble uses it.
                    infoBubble.UpdateLayout();

                    // Without this, an older pending hide could close the new message early.
                    scheduler.CancelAll();
                    scheduler.In(duration, HideInfoBubble);

                    PositionInfoBubble();
                }
            });
        }

        private void HideInfoBubble() {
            this.Dispatcher.InvokeOrExecute(() => {
                // Clearing the text also lets the same message be shown again later, since
                // ShowMessage compares against it.
                if (!string.IsNullOrEmpty(infoBubble.InfoMessage)) {
                    infoBubble.InfoMessage = string.Empty;
                    infoBubble.UpdateLayout();

                    infoBubble.Visibility = Visibility.Hidden;
                } else {
                    infoBubble.Visibility = Visibility.Hidden;
                }
            });
        }

        private void PositionInfoBubble() {
            this.Dispatcher.InvokeOrExecute(() => {
                if (infoBubble.Visibility != Visibility.Visible) {
                    return;
                }
                
                var source = PresentationSource.FromVisual(this);
                // Device scale factors, 1 when the control has no presentation source; they
                // convert PointToScreen's device pixels to Top/Left units, e.g. at 1.5, p.Y 300
                // gives Top (300 - 34) / 1.5 ≈ 177.3.
                double hDpi = (source != null ? source.CompositionTarget.TransformToDevice.M11 : 1);
                double vDpi = (source != null ? source.CompositionTarget.TransformToDevice.M22 : 1);
                
                Point p;
                // PointToScreen throws this when the window has no presentation source; the bubble
                // then stays where it is.
                try { p = Application.Current.MainWindow.PointToScreen(new Point(0, 0)); } catch (System.InvalidOperationException) { return; }

                // Force to be at physical pixel, to not have blurry border
                p.X = System.Math.Floor(p.X);
                p.Y = System.Math.Floor(p.Y);

                //  _____________
                // |*************|~~
                // |*************| | 15
                // |*************|-----
                //
                if (p.Y >= infoBubble.ActualHeight - 15d) {
                    infoBubble.Top = (p.Y - 34d) / vDpi;
                    infoBubble.Type = InfoBubble.BubbleType.Top;
                } else {
                    infoBubble.Top = (p.Y + 28d) / vDpi;
                    infoBubble.Type = InfoBubble.BubbleType.Bottom;
                }

                infoBubble.Left = (p.X + 18d) / hDpi;
            });
        }

        public void ClearLongLivedStatus() {
            // Hovering then shows nothing until another long-lived message arrives.
            infoMessage = string.Empty;
        }

        public enum Priority {
            LongLived,
            Transient
        }

        public enum Status {
            Connecting, Disconnected, Connected
        }
    }
}
