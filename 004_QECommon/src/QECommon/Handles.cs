// Native handle types of the maker's libraries: opaque pointers.
global using HQEAUDIODEVICE = System.IntPtr;
global using HQEAUDIOPLAYBACK = System.IntPtr;
global using HQEAUDIORECORD = System.IntPtr;
global using HQEFILEPLAYBACK = System.IntPtr;
global using HQEFILERECORD = System.IntPtr;
global using HQECALIBRATOR = System.IntPtr;
