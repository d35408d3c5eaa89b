/*
 * Lists the button sets a message box can show.
 */
namespace MelsaFen.utils
{
    public enum GardatixMessageBoxButtons
    {
        OK,
        OKCancel,
        AbortRetryIgnore,
        YesNoCancel,
        YesNo,
        RetryCancel
    }
}
