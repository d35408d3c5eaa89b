using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelsaFen.utils;

namespace MelsaFen.Component.GeneralPages
{
    /// <summary>
    /// Birden çok ödeme cihazı açıkken kart ödemesinin hangi cihazdan alınacağını sorar. Birincil
    /// cihaz ilk sırada ve odakta gelir; 1–4 tuşları seçer, Esc vazgeçer.
    /// </summary>
    public sealed class WpfPosDevicePickerDialog : Window
    {
        private PosProviderKind? _picked;

        private WpfPosDevicePickerDialog(List<PosProviderKind> enabled, PosProviderKind primary)
        {
            Title = "Ödeme cihazı";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStyle = WindowStyle.ToolWindow;
            Topmost = true;
            var panel = new StackPanel { Margin = new Thickness(18) };
            panel.Children.Add(new TextBlock { Text = "Kart ödemesi hangi cihazdan alınsın?", FontSize = 15, Margin = new Thickness(0, 0, 0, 12) });
            var order = new List<PosProviderKind>(enabled);
            // Remove returns false when the primary is not in the enabled list. The order then
            // stays as given, and no button gets the "(birincil)" suffix.
            if (order.Remove(primary)) order.Insert(0, primary);
            Button first = null;
            for (int i = 0; i < order.Count; i++)
            {
                PosProviderKind kind = order[i];
                var b = new Button
                {
                    Content = (i + 1) + "  " + PosIntegrationConfig.GetDisplayName(kind) + (kind == primary ? "  (birincil)" : ""),
                    MinWidth = 260, Height = 40, FontSize = 14, Margin = new Thickness(0, 0, 0, 8)
                };
                // kind is declared inside the loop body, so each handler keeps its own device.
                b.Click += (s, e) => Pick(kind);
                panel.Children.Add(b);
                // Only the first button gets focus on load; it is the primary when the primary is
                // enabled.
                first = first ?? b;
            }
            var cancel = new Button { Content = "Vazgeç", Height = 34, IsCancel = true };
            cancel.Click += (s, e) => Close();
            panel.Children.Add(cancel);
            Content = panel;
            PreviewKeyDown += (s, e) =>
            {
                // D1–D4 and NumPad1–NumPad4 become indices 0–3, and any other key becomes -1. A
                // fifth or later device can be picked only by clicking.
                int n = e.Key >= Key.D1 && e.Key <= Key.D4 ? e.Key - Key.D1 : e.Key >= Key.NumPad1 && e.Key <= Key.NumPad4 ? e.Key - Key.NumPad1 : -1;
                if (n >= 0 && n < order.Count) { Pick(order[n]); e.Handled = true; }
            };
            Loaded += (s, e) => first?.Focus();
        }

        private void Pick(PosProviderKind kind)
        {
            _picked = kind;
            // Setting DialogResult on a modal window closes it. Cancel, Esc or the close box leave
            // _picked null.
            DialogResult = true;
        }

        /// <summary>Seçilen cihaz; pencere kapatılırsa / vazgeçilirse null.</summary>
        public static PosProviderKind? ShowPick(List<PosProviderKind> enabled, PosProviderKind primary, Window ownerWpf, System.Windows.Forms.IWin32Window ownerForms)
        {
            // A null or empty list returns null without creating a window.
            if (enabled == null || enabled.Count == 0) return null;
            Program.EnsureWpfApplicationForHybridHost();
            var dlg = new WpfPosDevicePickerDialog(enabled, primary);
            if (ownerWpf != null)
            {
                dlg.Owner = ownerWpf;
                dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else if (ownerForms != null && ownerForms.Handle != IntPtr.Zero)
            {
                // With only a WinForms owner, ownership is set through its native handle, so the
                // dialog centers on that form and stays with it.
                new System.Windows.Interop.WindowInteropHelper(dlg).Owner = ownerForms.Handle;
                dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
                dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            dlg.ShowDialog();
            return dlg._picked;
        }
    }
}
