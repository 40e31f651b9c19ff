using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows;

namespace TunaDesktop.Controls
{
    /// <summary>
    /// An image with a 0.14 s fade-out, and a fade-in combined with a scale pop from 0.85 to 1.
    /// </summary>
    public class AnimatedImage : Image
    {
        Storyboard fadeAnimation = new Storyboard();
        Storyboard showAnimation = new Storyboard();
       

        public AnimatedImage()
        {
            this.Name = "AnimatedImage";
            SetUpAnimations();
            // The storyboards find their targets by name. The control gets its own name scope and
            // registers itself in it, so Begin(this) can resolve "AnimatedImage".
            NameScope.SetNameScope(this, new NameScope());
            RegisterName(Name, this);
        }

        /// <summary>
        /// Handlers attach straight to the storyboard's Completed event, so they fire after each
        /// run.
        /// </summary>
        public event EventHandler ShowAnimationComplete
        {
            add { showAnimation.Completed += value; }
            remove { showAnimation.Completed -= value; }
        }

        public event EventHandler FadeAnimationComplete
        {
            add { fadeAnimation.Completed += value; }
            remove { fadeAnimation.Completed -= value; }
        }

        public void StartFadeAnimation()
        {
            fadeAnimation.Begin(this);
        }

        public void StartShowAnimation()
        {
            showAnimation.Begin(this);
        }

        void SetUpAnimations()
        {
            var t = TimeSpan.FromSeconds(0.14);
            var fanim = new DoubleAnimation(1, 0, t);
            var sanim = new DoubleAnimation(0, 1, t);

            fadeAnimation.Children.Add(fanim);
            showAnimation.Children.Add(sanim);

            Storyboard.SetTargetName(fanim, this.Name);
            Storyboard.SetTargetProperty(fanim, new PropertyPath(Image.OpacityProperty));

            Storyboard.SetTargetName(sanim, this.Name);
            Storyboard.SetTargetProperty(sanim, new PropertyPath(Image.OpacityProperty));

            double from = .85;
            double to = 1;
            // The pop lasts 0.1 s, so it ends before the 0.14 s opacity change.
            double time = .1;
            var grow = new DoubleAnimation(from, to, TimeSpan.FromSeconds(time));
            var grow2 = new DoubleAnimation(from, to, TimeSpan.FromSeconds(time));

            var scaleTrans = new ScaleTransform(1, 1);
            // Scaling about the centre makes the image grow from its middle rather than from the
            // top-left corner.
            RenderTransformOrigin = new Point(0.5, .5);
            RenderTransform = scaleTrans;

            // These paths go through RenderTransform, so they only work while it is still the
            // ScaleTransform set above.
            Storyboard.SetTargetProperty(grow2, new PropertyPath("RenderTransform.ScaleY"));
            Storyboard.SetTargetProperty(grow, new PropertyPath("RenderTransform.ScaleX"));

            Storyboard.SetTargetName(grow, Name );
            Storyboard.SetTargetName(grow2, Name );

            showAnimation.Children.Add(grow);
            showAnimation.Children.Add(grow2);
        }

        internal void FadeDown()
        {
            this.fadeAnimation.Begin(this);
        }

        internal void FadeUp()
        {
            showAnimation.Begin(this);
        }
    }
}
