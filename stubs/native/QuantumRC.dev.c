/* Stand-in for the debug build of the remote control library: the same as QuantumRC.c. */
#include "QuantumRC.c"
