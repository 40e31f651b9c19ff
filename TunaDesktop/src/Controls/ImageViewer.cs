/*
 * Shows cover art for a song in a Grid holding an AnimatedImage, fading the first image in and
 * cross-fading later ones. LoadCoverArt records the incoming SongInfo, then LoadImage queues
 * FadeUpImage or SwapImage on the dispatcher, and each one downloads through DownloadImage and
 * runs its handler once the bitmap is ready. Images smaller than 20 on either side are replaced by
 * a bundled logo that goes through the same handler. Only when the new image is shown does
 * incomingSongInfo become currentSongInfo, which drives the hand cursor and the purchase-link
 * click.
 */
using StreamLib.Tuna;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Cache;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Action = System.Action;

namespace TunaDesktop.Controls
{
    public class ImageViewer : Grid
    {
        private AnimatedImage AnimImage;
        private SongInfo currentSongInfo;
        private SongInfo incomingSongInfo;
        /// <summary>
        /// Keeps a reference to each bitmap still downloading; entries are removed on completion or
        /// failure.
        /// </summary>
        private HashSet<BitmapImage> sources = new HashSet<BitmapImage>();
        public ImageViewer()
        {
            AnimImage = new AnimatedImage();
            Children.Add(AnimImage);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            // Shows the hand whenever a purchase URL exists, even one that OnMouseUp will later
            // reject.
            this.Cursor = (currentSongInfo != null && currentSongInfo.PurchaseUrl != null) ? Cursors.Hand : Cursors.Arrow;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Handling the press stops it from reaching parent elements.
            e.Handled = true;
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            e.Handled = true;
            Uri uri;
            // Only absolute http or https URLs are opened; anything else is silently ignored.
            if (currentSongInfo != null && currentSongInfo.PurchaseUrl != null
                &&
            Uri.TryCreate(currentSongInfo.PurchaseUrl, UriKind.Absolute, out uri)
                &&
            (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                try
                {
                    System.Diagnostics.Process.Start(uri.ToString());
                }
                catch (FileNotFoundException )
                {
              
                }
                    
            }
      
        }

         public void LoadCoverArt(SongInfo songInfo)
        {
            // Set before downloading so the handler can promote it; if ImageUrl does not parse,
            // nothing loads and this stays pending until the next successful load.
            incomingSongInfo = songInfo;
            Uri uri;
            if (Uri.TryCreate(songInfo.ImageUrl, UriKind.Absolute, out uri)) { LoadImage(uri); }
        }
        public void LoadImage(Uri uri)
        {
            // A null Source means no image has been shown yet, so the image is hidden until FadeUp
            // runs.
            if (AnimImage.Source == null)
            {
                AnimImage.Opacity = 0;

                LoadDeferredImage(uri);
            }
            else
            {
                LoadThenSwapDeferredImage(uri);
            }

        }
     
        private void LoadDeferredImage(Uri uri)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action<Uri>(FadeUpImage), uri);
        }
        private void LoadThenSwapDeferredImage(Object uri)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action<Uri>(SwapImage), uri);
        }
        private void FadeUpImage(Uri uri)
        {
          
            
            Action<BitmapImage> handler = null;
            // Assigned in two steps so the lambda can pass itself to ReplaceSmallImage, which lets
            // the fallback logo reuse the same handler.
            handler = src =>
            {
                sources.Remove(src);
                if (ReplaceSmallImage(src, handler)) { return; }
                AnimImage.Opacity = 0;
                AnimImage.Source = src;
                currentSongInfo = incomingSongInfo;
                incomingSongInfo = null;
                if (this.IsMouseOver) { this.Cursor = (currentSongInfo != null && currentSongInfo.PurchaseUrl != null) ? Cursors.Hand : Cursors.Arrow; }
                AnimImage.FadeUp();
            };
            DownloadImage(uri, handler);
        }
        private void SwapImage(Uri uri)
        {
            Action<BitmapImage> handler = null;
            handler = src =>
            {
                // The old image fades out first, and the source and song info change only when
                // that fade completes.
                if (ReplaceSmallImage(src, handler)) { sources.Remove(src); return; }
                EventHandler animationCompleteHandler = null;
                animationCompleteHandler = (sender1, e1) =>
                {
                    // Unsubscribing makes each swap's completion handler run only once.
                    AnimImage.FadeAnimationComplete -= animationCompleteHandler;
                    sources.Remove(src);
                    currentSongInfo = incomingSongInfo;
                    incomingSongInfo = null;
                    if (this.IsMouseOver) { this.Cursor = (currentSongInfo != null && currentSongInfo.PurchaseUrl != null) ? Cursors.Hand : Cursors.Arrow; }
                    AnimImage.Source = src;
                    AnimImage.StartShowAnimation();
                };

                AnimImage.FadeAnimationComplete += animationCompleteHandler;
                AnimImage.StartFadeAnimation();
            };
            DownloadImage(uri, handler);
        }
        private bool ReplaceSmallImage(BitmapImage src, Action<BitmapImage> handler)
        {
            // For example, a 16x16 image fails the check, and the logo from the Images folder
            // beside the entry assembly is loaded instead.
            if (src.Width < 20 || src.Height < 20)
            {
                DownloadImage(new Uri(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Images", "TunaLogoNew.png")), handler);
                return true;
            }
            return false;
        }
        private void DownloadImage(Uri uri, Action<BitmapImage> handler)
        {
            BitmapImage src = new BitmapImage();
            src.BeginInit();
            src.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
            src.UriCachePolicy = new RequestCachePolicy(RequestCacheLevel.Default);
            src.UriSource = uri;
            src.EndInit();
            // A bitmap that is still fetching defers the handler to DownloadCompleted; otherwise
            // the handler runs right away. On failure the handler never runs, so the song info is
            // not promoted.
            if (src.IsDownloading)
            {
                sources.Add(src);
                src.DownloadCompleted += (s, e) => { handler(src); };
                src.DownloadFailed += (s, e) =>
               {
                   sources.Remove(src);
               };
            }
            else
            {
                handler(src);
            }

        }
    }
}
