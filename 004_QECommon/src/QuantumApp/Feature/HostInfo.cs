/*
 * Gathers facts about the Windows host, mostly by running WMI queries through System.Management.
 * Each query-based getter hands a lambda to ExecuteManagementQuery, which runs it and, on any
 * exception, logs the error and returns a fallback: an empty string for text, -1 for counts and
 * memory size. Each getter opens and disposes its own searcher, so no state is shared between
 * calls. GetHostType and GetVersion return their values without querying WMI.
 */
using System;
using System.Management;
using System.Text;
using QEDebug;

namespace QuantumApp.Feature
{
    public class HostInfo
    {
        /// <summary>
        /// Runs the query and catches every exception, so callers never see a WMI failure; they get
        /// fallbackValue instead, and queryName only labels the log entry.
        /// </summary>
        private T ExecuteManagementQuery<T>(string queryName, T fallbackValue, Func<T> query)
        {
            try
            {
                return query();
            }
            catch (Exception ex)
            {
                Log.Error($"HostInfo {queryName} failed. {ex}");
                return fallbackValue;
            }
        }

        public string GetHostType()
        {
            return "Windows";
        }

        public string GetUUID()
        {
            return ExecuteManagementQuery("GetUUID", string.Empty, () =>
            {
                // Starts empty and is overwritten by each object that has a non-null UUID, so the
                // last such object wins and no match returns an empty string.
                var uuid = "";
                using var searcher = new ManagementObjectSearcher("SELECT UUID FROM Win32_ComputerSystemProduct");
                foreach (var item in searcher.Get())
                {
                    var value = item["UUID"];
                    if (value != null)
                    {
                        uuid = (String)value;
                    }
                }

                return uuid;
            });
        }

        public string GetCPUName()
        {
            return ExecuteManagementQuery("GetCPUName", string.Empty, () =>
            {
                using var searcher = new ManagementObjectSearcher("SELECT Name FROM Win32_Processor");
                var searcherResult = searcher.Get();
                var cpubuilder = new StringBuilder();
                var i = 0;
                foreach (var item in searcherResult)
                {
                    i++;
                    var value = item["Name"];

                    if (value != null)
                    {
                        // i counts every returned object, null names included, and is compared
                        // with Count, so only the last object's name is appended without a
                        // semicolon; two processors named A and B give "A;B".
                        if (i == searcherResult.Count)
                        {
                            cpubuilder.Append(value.ToString());
                        }

                        else
                        {
                            cpubuilder.Append(value.ToString() + ";");
                        }


                    }
                }

                return cpubuilder.ToString();
            });
        }

        public string GetGPUName()
        {
            return ExecuteManagementQuery("GetGPUName", string.Empty, () =>
            {
                using var searcher = new ManagementObjectSearcher("SELECT Name FROM Win32_VideoController");
                var searcherResult = searcher.Get();
                var gpuBuilder = new StringBuilder();
                var j = 0;
                foreach (var item in searcherResult)
                {
                    j++;
                    var value = item["Name"];

                    if (value != null)
                    {
                        // Same joining rule as GetCPUName: j counts every video controller, and
                        // only the last one skips the trailing semicolon.
                        if (j == searcherResult.Count)
                        {
                            gpuBuilder.Append(value.ToString());
                        }

                        else
                        {
                            gpuBuilder.Append(value.ToString() + ";");
                        }

                    }
                }

                return gpuBuilder.ToString();
            });
        }

        public int GetMonitorCount()
        {
            return ExecuteManagementQuery("GetMonitorCount", -1, () =>
            {
                using var searcher =
                    new ManagementObjectSearcher("SELECT Name FROM Win32_PnPEntity WHERE service=\"monitor\"");
                var searcherResult = searcher.Get();
                // Counts the PnP entities whose service is "monitor"; none gives 0, while a failed
                // query gives -1 through the fallback.
                return searcherResult.Count;
            });
        }

        public long GetRAM()
        {
            return ExecuteManagementQuery("GetRAM", -1L, () =>
            {
                // Stays 0 when no object parses, so "no data" returns 0 and only an exception
                // returns -1.
                var ram = 0L;
                using var searcher = new ManagementObjectSearcher("SELECT TotalPhysicalMemory FROM Win32_ComputerSystem");
                foreach (ManagementBaseObject queryObj in searcher.Get())
                {
                    if (queryObj != null)
                    {
                        // TryParse sets ram to 0 when it fails, so the loop moves to the next
                        // object; the first value that parses ends the loop.
                        if (Int64.TryParse(queryObj["TotalPhysicalMemory"]?.ToString() ?? "", out ram))
                        {
                            break;
                        }
                    }
                }

                return ram;
            });
        }

        public string GetVersion()
        {
            // Joins Major, Minor and Build with dots, so version 10.0.19045 with revision 0
            // becomes "10.0.19045".
            return $"{Environment.OSVersion.Version.Major}.{Environment.OSVersion.Version.Minor}.{Environment.OSVersion.Version.Build}";
        }

        public string GetModel()
        {
            return ExecuteManagementQuery("GetModel", string.Empty, () =>
            {
                var model = "";
                using var searcher = new ManagementObjectSearcher("SELECT SystemFamily,Manufacturer FROM Win32_ComputerSystem");
                foreach (ManagementBaseObject queryObj in searcher.Get())
                {
                    if (queryObj != null)
                    {
                        var queryObjValue0 = queryObj["SystemFamily"];
                        var queryObjValue1 = queryObj["Manufacturer"];
                        // Builds "Manufacturer SystemFamily" from the first non-null object; a
                        // missing part becomes empty but the space stays.
                        model = $"{(object)queryObjValue1 ?? ""} {(object)queryObjValue0 ?? ""}";
                        break;
                    }
                }

                return model;
            });
        }
    }
}
