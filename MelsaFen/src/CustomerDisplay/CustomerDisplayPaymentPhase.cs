/*
 * Lists the payment states a customer display can show: none, waiting, success, failed or
 * cancelled.
 */
using System.Drawing.Text;
using System.Windows.Forms;
using MelsaFen.utils;

namespace MelsaFen.CustomerDisplay
{
    public enum CustomerDisplayPaymentPhase
    {
        None,
        Waiting,
        Success,
        Failed,
        Cancelled
    }
}
