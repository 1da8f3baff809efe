using Microsoft.Win32;
using QEChangeService;
using QECommon;
using QEFeature;
using System.IO.Compression;
using System.Text.Json;
using System.Threading.Channels;

namespace QEService
{
}
