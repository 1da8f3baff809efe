using Microsoft.Win32;
using QECommon;
using System.IO.Compression;
using System.Text.Json;
using System.Threading.Channels;

namespace QEService
{
}
