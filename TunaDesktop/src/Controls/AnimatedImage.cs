/*
 * Fades the image out, or fades it back in while growing it from 85% to full size, using two
 * storyboards built once in the constructor. The control names itself and registers that name in
 * its own name scope, so each storyboard started with Begin(this) resolves its target name back to
 * this control. Completion events forward straight to each storyboard's Completed event.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows;

namespace TunaDesktop.Controls
{
    public class AnimatedImage : Image
    {
        Storyboard fadeAnimation = new Storyboard();
        /// <summary>
        /// Fade-in (opacity 0 to 1 over 0.14 s) runs alongside ScaleX and ScaleY from 0.85 to 1
        /// over 0.1 s, so the growth ends just before the fade.
        /// </summary>
        Storyboard showAnimation = new Storyboard();
       

        public AnimatedImage()
        {
            this.Name = "AnimatedImage";
            // Name must already be set here, because every animation's target name is read from
            // it.
            SetUpAnimations();
            NameScope.SetNameScope(this, new NameScope());
            // Without this registration Begin(this) cannot find the element the target names refer
            // to.
            RegisterName(Name, this);
        }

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
            var fadeOut = new DoubleAnimation(1, 0, t);
            var fadeIn = new DoubleAnimation(0, 1, t);

            fadeAnimation.Children.Add(fadeOut);
            showAnimation.Children.Add(fadeIn);

            Storyboard.SetTargetName(fadeOut, this.Name);
            Storyboard.SetTargetProperty(fadeOut, new PropertyPath(Image.OpacityProperty));

            Storyboard.SetTargetName(fadeIn, this.Name);
            Storyboard.SetTargetProperty(fadeIn, new PropertyPath(Image.OpacityProperty));

            double from = .85;
            double to = 1;
            double time = .1;
            var growX = new DoubleAnimation(from, to, TimeSpan.FromSeconds(time));
            var growY = new DoubleAnimation(from, to, TimeSpan.FromSeconds(time));

            // The scale animations address RenderTransform.ScaleX/ScaleY, so RenderTransform must
            // stay a ScaleTransform for those paths to resolve.
            var scaleTrans = new ScaleTransform(1, 1);
            // Scaling about the centre makes the image growX from its middle rather than from the
            // top-left corner.
            RenderTransformOrigin = new Point(0.5, .5);
            RenderTransform = scaleTrans;

            Storyboard.SetTargetProperty(growY, new PropertyPath("RenderTransform.ScaleY"));
            Storyboard.SetTargetProperty(growX, new PropertyPath("RenderTransform.ScaleX"));

            Storyboard.SetTargetName(growX, Name );
            Storyboard.SetTargetName(growY, Name );

            showAnimation.Children.Add(growX);
            showAnimation.Children.Add(growY);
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
