using QECommon;

namespace QEService.Feature
{
}
