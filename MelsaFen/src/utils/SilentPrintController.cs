/*
 * Prints through StandardPrintController, which, unlike PrintDocument's default controller, shows
 * no progress dialog; each override only passes through to the base implementation.
 */
using System.Drawing;
using System.Drawing.Printing;

namespace MelsaFen.utils
{
    public class SilentPrintController : StandardPrintController
    {
        public override void OnStartPrint(PrintDocument document, PrintEventArgs e)
        {
            base.OnStartPrint(document, e);
        }

        public override Graphics OnStartPage(PrintDocument document, PrintPageEventArgs e)
        {
            return base.OnStartPage(document, e);
        }

        public override void OnEndPage(PrintDocument document, PrintPageEventArgs e)
        {
            base.OnEndPage(document, e);
        }

        public override void OnEndPrint(PrintDocument document, PrintEventArgs e)
        {
            base.OnEndPrint(document, e);
        }
    }
}
