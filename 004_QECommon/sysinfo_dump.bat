@echo off
rem Writes this machine's system information into the folder given as the first argument (Windows only).
echo System information into %1
systeminfo > "%~1\systeminfo.txt"
dxdiag /t "%~1\dxdiag.txt"
driverquery /v > "%~1\drivers.txt"
echo Done
