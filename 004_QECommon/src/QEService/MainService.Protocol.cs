using QEMISC;
using QERC;
using System.IO.Compression;

namespace QEService
{
}
