/*
 * Shows themed modal message boxes from both WPF and WinForms code. Each entry point makes sure a
 * WPF Application exists, plays a sound chosen by the icon, and cleans up the text and caption. It
 * then sizes the themed window to the work area, sets an owner and blocks until the user answers.
 * The WinForms path also re-enables the native owner window afterwards, whether the dialog
 * returned or threw.
 */
using System;
using System.Media;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using MelsaFen.Component.GeneralPages;
using MelsaFen.Props;
using WpfMessageBoxResult = System.Windows.MessageBoxResult;
using WpfMessageBoxButtons = System.Windows.MessageBoxButton;
using WpfMessageBoxIcon = System.Windows.MessageBoxImage;

namespace MelsaFen.utils
{
    /// <summary>
    /// MetroMessageBox yerine geçen tema duyarlı mesaj kutusu helper'ı (WPF tabanlı).
    ///
    /// Aktif tema (WpfMainView'deki IsDarkMode) ile uyumlu olarak:
    /// - WpfMainView.IsDarkMode true ise koyu chrome
    /// - aksi halde açık chrome
    ///
    /// Ses efektleri (MetroMessageBox benzeri):
    /// - Hata (Stop/Error)        => SystemSounds.Hand
    /// - Uyarı (Warning)          => SystemSounds.Exclamation
    /// - Sorgu (Question)         => SystemSounds.Beep
    /// - Bilgi (Information)      => SystemSounds.Asterisk
    ///
    /// Kullanım (WPF içinden — Owner otomatik MainWindow):
    /// MessageBoxResult result = ThemedMessageBox.Show("Mesaj", "Başlık",
    ///     MessageBoxButton.YesNo, MessageBoxImage.Question);
    ///
    /// Kullanım (WinForms içinden form'a owner):
    /// ThemedMessageBox.ShowFromWinForms(this, "Mesaj", "Başlık", ...);
    /// </summary>
    public static class ThemedMessageBox
    {
        /// <summary>
        /// Read on every call, so a theme switch affects the next box that opens.
        /// </summary>
        private static bool UseDarkChrome => WpfMainView.IsDarkMode;

        /// <summary>WPF içinden modal mesaj kutusu (owner = Application.MainWindow).</summary>
        public static WpfMessageBoxResult Show(
            string messageText,
            string caption = "",
            WpfMessageBoxButtons button = WpfMessageBoxButtons.OK,
            WpfMessageBoxIcon icon = WpfMessageBoxIcon.None,
            bool playSound = true,
            string copyableLabel = null,
            string copyableValue = null)
        {
            // If there is no application or main window, the owner is null and the box is centred
            // on the screen.
            return Show(
                System.Windows.Application.Current?.MainWindow,
                messageText,
                caption,
                button,
                icon,
                playSound,
                copyableLabel,
                copyableValue);
        }

        /// <summary>WPF pencere sahipli ileti (ana pencere veya artık açık olan bir WPF penceresi).</summary>
        public static WpfMessageBoxResult Show(
            Window owner,
            string messageText,
            string caption = "",
            WpfMessageBoxButtons button = WpfMessageBoxButtons.OK,
            WpfMessageBoxIcon icon = WpfMessageBoxIcon.None,
            bool playSound = true,
            string copyableLabel = null,
            string copyableValue = null)
        {
            // This must run before the window is created and closed, so closing it does not shut
            // down the WPF application.
            EnsureWpfApplication();
            if (playSound)
            {
                PlaySound(icon);
            }

            // The caption is normalised together with the icon, so an empty caption may still get
            // a title.
            messageText = UserFacingAlert.SanitizeMessage(messageText);
            caption = UserFacingAlert.NormalizeCaptionWpf(caption, icon);

            var wpfMessageBox = new WpfThemedMessageBox();
            wpfMessageBox.Apply(messageText, caption, button, icon, UseDarkChrome, copyableLabel, copyableValue);
            var workArea = SystemParameters.WorkArea;
            // Both limits are capped at 92% of the work-area height and 94% of its width. WPF's
            // default MaxHeight is infinity, so with a 1000-pixel work area the cap is 920, while
            // a window already limited to 600 keeps 600.
            wpfMessageBox.MaxHeight = Math.Min(wpfMessageBox.MaxHeight > 0 ? wpfMessageBox.MaxHeight : workArea.Height * 0.92, workArea.Height * 0.92);
            wpfMessageBox.MaxWidth = Math.Min(wpfMessageBox.MaxWidth > 0 ? wpfMessageBox.MaxWidth : workArea.Width * 0.94, workArea.Width * 0.94);
            // An owner that is not loaded yet is ignored, because a window cannot be centred on
            // it.
            if (owner != null && owner.IsLoaded)
            {
                wpfMessageBox.Owner = owner;
                wpfMessageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                wpfMessageBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            // Blocks until the window closes; Result holds the button the window recorded.
            wpfMessageBox.ShowDialog();
            return wpfMessageBox.Result;
        }

        /// <summary>
        /// WinForms içinden modal mesaj kutusu — Owner olarak IWin32Window sahiplenilir.
        /// MetroMessageBox.Show(formThis, ...) yerine kullanılır.
        /// </summary>
        public static WpfMessageBoxResult ShowFromWinForms(
            System.Windows.Forms.IWin32Window winFormsOwner,
            string messageText,
            string caption = "",
            WpfMessageBoxButtons button = WpfMessageBoxButtons.OK,
            WpfMessageBoxIcon icon = WpfMessageBoxIcon.None,
            bool playSound = true,
            string copyableLabel = null,
            string copyableValue = null)
        {
            // This follows the same steps as the WPF overload, except that the owner is a native
            // window handle.
            EnsureWpfApplication();
            if (playSound)
            {
                PlaySound(icon);
            }

            messageText = UserFacingAlert.SanitizeMessage(messageText);
            caption = UserFacingAlert.NormalizeCaptionWpf(caption, icon);

            var wpfMessageBox = new WpfThemedMessageBox();
            wpfMessageBox.Apply(messageText, caption, button, icon, UseDarkChrome, copyableLabel, copyableValue);
            var workArea = SystemParameters.WorkArea;
            wpfMessageBox.MaxHeight = Math.Min(wpfMessageBox.MaxHeight > 0 ? wpfMessageBox.MaxHeight : workArea.Height * 0.92, workArea.Height * 0.92);
            wpfMessageBox.MaxWidth = Math.Min(wpfMessageBox.MaxWidth > 0 ? wpfMessageBox.MaxWidth : workArea.Width * 0.94, workArea.Width * 0.94);

            // Reading Handle can throw, for example on a disposed form, so any failure falls back
            // to no owner.
            IntPtr ownerHandle = IntPtr.Zero;
            try
            {
                if (winFormsOwner != null && winFormsOwner.Handle != IntPtr.Zero)
                {
                    ownerHandle = winFormsOwner.Handle;
                }
            }
            catch
            {
                ownerHandle = IntPtr.Zero;
            }

            try
            {
                if (ownerHandle != IntPtr.Zero)
                {
                    // WindowInteropHelper links the WPF window to the WinForms handle so it stays
                    // on top of the form and is centred on it.
                    var helper = new WindowInteropHelper(wpfMessageBox);
                    helper.Owner = ownerHandle;
                    wpfMessageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                else
                {
                    wpfMessageBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }

                wpfMessageBox.ShowDialog();
                return wpfMessageBox.Result;
            }
            finally
            {
                // Runs even if ShowDialog throws, so the form that was blocked during the dialog
                // is switched back to accepting input.
                RestoreWinFormsOwner(ownerHandle);
            }
        }

        /// <summary>
        /// Safe to call with a disposed or null owner: both cases end without an error.
        /// </summary>
        public static void RestoreWinFormsOwner(System.Windows.Forms.IWin32Window winFormsOwner)
        {
            try
            {
                if (winFormsOwner == null)
                {
                    return;
                }

                RestoreWinFormsOwner(winFormsOwner.Handle);
            }
            catch
            {
                // Handle artık geçersizse yoksay.
            }
        }

        /// <summary>
        /// IsWindow guards against a handle whose window has already been destroyed.
        /// </summary>
        public static void RestoreWinFormsOwner(IntPtr hwnd)
        {
            try
            {
                if (hwnd == IntPtr.Zero || !IsWindow(hwnd))
                {
                    return;
                }

                EnableWindow(hwnd, true);
            }
            catch
            {
                // Üst pencere artık mevcut değil olabilir.
            }
        }

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool EnableWindow(IntPtr hWnd, bool bEnable);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool IsWindow(IntPtr hWnd);

        /// <summary>
        /// If an application exists, only its shutdown mode is changed. If not, a new one is
        /// created, which becomes Application.Current for later calls.
        /// </summary>
        private static void EnsureWpfApplication()
        {
            if (System.Windows.Application.Current != null)
            {
                try
                {
                    if (System.Windows.Application.Current.ShutdownMode != System.Windows.ShutdownMode.OnExplicitShutdown)
                    {
                        System.Windows.Application.Current.ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;
                    }
                }
                catch
                {
                    // Uygulama nesnesi erişilemezse kullanıcı arayüzü kapanmasını engelleme.
                }
                return;
            }

            try
            {
                var app = new System.Windows.Application
                {
                    ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown
                };
            }
            catch
            {
                // Aynı anda başka bir uygulama nesnesi oluşturulamazsa mevcut uygulama devam eder.
            }
        }

        /// <summary>
        /// None plays nothing. Error, Stop and Hand share one enum value, as do Warning and
        /// Exclamation, so each check covers both names.
        /// </summary>
        private static void PlaySound(WpfMessageBoxIcon icon)
        {
            if (icon == WpfMessageBoxIcon.None)
            {
                return;
            }

            try
            {
                if (icon == WpfMessageBoxIcon.Error || icon == WpfMessageBoxIcon.Stop || icon == WpfMessageBoxIcon.Hand)
                {
                    SystemSounds.Hand.Play();
                }
                else if (icon == WpfMessageBoxIcon.Warning || icon == WpfMessageBoxIcon.Exclamation)
                {
                    SystemSounds.Exclamation.Play();
                }
                else if (icon == WpfMessageBoxIcon.Question)
                {
                    SystemSounds.Beep.Play();
                }
                else
                {
                    // Information, its alias Asterisk, and any other value fall through to the
                    // Asterisk sound.
                    SystemSounds.Asterisk.Play();
                }
            }
            catch
            {
                // Ses oynatma hataları ana akışı engellememeli.
            }
        }
    }
}
