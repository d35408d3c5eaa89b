using System.Data.Common;
using System.Management;
using System.Net.Http;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using MetroFramework;
using MetroFramework.Controls;
using MetroFramework.Forms;
using Newtonsoft.Json;
using MelsaFen.Business;
using MelsaFen.Data;
using MelsaFen.Model;
using MelsaFen.Props;
using ZXing;
using TextBox = System.Windows.Forms.TextBox;
using Timer = System.Windows.Forms.Timer;
using Newtonsoft.Json.Linq;

namespace MelsaFen
{
    public partial class SalesPage : MetroForm
    {
    }
}
