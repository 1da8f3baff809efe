@echo off
rem Copies the QuantumENGINE log files from the temp folder given as the second argument into the folder given as the first (Windows only).
echo Logs of %2 into %1
if not "%~2"=="" copy /y "%~2\QuantumENGINE\*.log" "%~1\"
echo Done
