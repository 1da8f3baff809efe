using QECommon;
using QERC;
