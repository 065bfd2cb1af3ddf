/*
 * Swaps a button's content for a spinning ⟳ icon and text while it is disabled, then runs the
 * given action on the button's dispatcher. The spinner is removed after a fixed 1.5-second timer,
 * or at once if the action throws. ShowLaunching captures the button's content and enabled state
 * first, so StopSpinner can restore them later. The timer tick and the failure path both end in
 * StopSpinner, which detaches the animation. When no button is given, the action simply runs
 * straight away.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace PelreNix
{
    public static class LaunchFeedback
    {
        private static readonly TimeSpan ShowDuration = TimeSpan.FromSeconds(1.5);

        /// <summary>
        /// The action may be null; both invoke sites use ?.Invoke, so a null action still shows and
        /// clears the spinner.
        /// </summary>
        public static void ShowLaunching(Button? button, Action launchAction)
        {
            // Without a button there is nothing to animate, so the action runs synchronously and
            // the call returns.
            if (button is null)
            {
                launchAction?.Invoke();
                return;
            }

            var originalContent = button.Content;
            // The prior enabled state is restored rather than forced to true, so a button that was
            // already disabled stays disabled.
            var originalEnabled = button.IsEnabled;

            // 回転アニメーションの ⟳ アイコンを作成
            var rotateTransform = new RotateTransform(0);
            var spinner = new TextBlock
            {
                Text = "⟳",
                FontSize = 14,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 6, 0),
                RenderTransformOrigin = new Point(0.5, 0.5),
                RenderTransform = rotateTransform
            };
            var spinnerText = new TextBlock
            {
                Text = "起動中...",
                VerticalAlignment = VerticalAlignment.Center
            };
            var panel = new StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal
            };
            panel.Children.Add(spinner);
            panel.Children.Add(spinnerText);

            button.Content = panel;
            button.IsEnabled = false;

            // 回転アニメーション
            var spinAnimation = new DoubleAnimation
            {
                From = 0,
                To = 360,
                Duration = new Duration(TimeSpan.FromSeconds(0.8)),
                RepeatBehavior = RepeatBehavior.Forever
            };
            rotateTransform.BeginAnimation(RotateTransform.AngleProperty, spinAnimation);

            // 指定時間後にアニメーション停止＆内容を元に戻す
            var timer = new DispatcherTimer { Interval = ShowDuration };
            // The timer is stopped on its first tick, so the restore runs once. It is not tied to
            // the action finishing.
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                StopSpinner();
            };
            timer.Start();

            // The action is queued at ApplicationIdle, below Render priority, so the new content
            // and disabled state can be drawn before the action starts. This also means
            // ShowLaunching returns before the action runs.
            button.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                try
                {
                    launchAction?.Invoke();
                }
                catch
                {
                    // The timer is stopped so its tick won't restore the button a second time. The
                    // button is restored at once before the exception is rethrown on the
                    // dispatcher.
                    timer.Stop();
                    StopSpinner();
                    throw;
                }
            }));

            void StopSpinner()
            {
                // Passing null to BeginAnimation removes the endless rotation so it no longer runs
                // after the content is swapped back.
                rotateTransform.BeginAnimation(RotateTransform.AngleProperty, null);
                button.Content = originalContent;
                button.IsEnabled = originalEnabled;
            }
        }
    }
}
