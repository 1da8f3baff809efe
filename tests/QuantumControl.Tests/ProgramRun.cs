using System.Diagnostics;
using Xunit;

// The runs publish their service's port in the one shared config of this process's scope: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuantumControl.Tests;

// The service and the control program started as their own processes, beside the tests, with a folder of the
// test's own: device list, temp folder (their logs) and service data folder.
internal sealed class ProgramRun : IDisposable
{
    public string Root { get; } = Directory.CreateTempSubdirectory("control-run-").FullName;
    public string DeviceList => Path.Combine(Root, "devices.txt");
    public string LogFolder => Path.Combine(Root, "tmp", "QuantumENGINE");
    public Dictionary<string, string> Environment { get; } = new();
    private readonly List<Process> m_Processes = new();

    public ProgramRun(string devices)
    {
        File.WriteAllText(DeviceList, devices);
        Directory.CreateDirectory(Path.Combine(Root, "tmp"));
    }

    /// <summary>Starts the service and waits until it says it started; the service starts the control program beside it.</summary>
    public void StartService()
    {
        Process service = Start("QuantumService", true);
        string line = string.Empty;
        while (!line.Contains("Service started") && service.StandardOutput.ReadLine() is string next)
            line = next;
        Assert.Contains("Service started", line);
    }

    public Process Start(string program, bool console, string arguments = "")
    {
        var info = new ProcessStartInfo(Path.IsPathRooted(program) ? program : Path.Combine(AppContext.BaseDirectory, program), arguments)
        {
            UseShellExecute = false,
            RedirectStandardInput = console,
            RedirectStandardOutput = console,
        };
        info.Environment["QE_DEVICE_LIST"] = DeviceList;
        info.Environment["TMPDIR"] = Path.Combine(Root, "tmp");
        info.Environment["QE_SERVICE_DATA_ROOT"] = Path.Combine(Root, "data");
        foreach (var pair in Environment)
            info.Environment[pair.Key] = pair.Value;
        Process process = Process.Start(info)!;
        m_Processes.Add(process);
        return process;
    }

    /// <summary>Waits for as many lines of the log (a name in the log folder, or a path) that hold both parts; returns their count.</summary>
    public int WaitFor(string logName, string part, string value = "", int seconds = 30, int times = 1)
    {
        string log = Path.Combine(LogFolder, logName);
        DateTime end = DateTime.UtcNow.AddSeconds(seconds);
        while (true)
        {
            if (File.Exists(log))
            {
                using var stream = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                string text = new StreamReader(stream).ReadToEnd();
                int count = text.Split('\n').Count(line => line.Contains(part) && line.Contains(value));
                if (count >= times)
                    return count;
            }
            Assert.True(DateTime.UtcNow < end, $"no line with {part} {value} in {logName}");
            Thread.Sleep(50);
        }
    }

    /// <summary>The service stops on "exit", after the programs that it started; the others are ended, last started first.</summary>
    public void Dispose()
    {
        for (int i = m_Processes.Count - 1; i >= 0; i--)
        {
            Process process = m_Processes[i];
            if (process.StartInfo.RedirectStandardInput && !process.HasExited)
            {
                foreach (int child in ChildrenOf(process.Id))
                    Process.GetProcessById(child).Kill(true);
                process.StandardInput.WriteLine("exit");
            }
            if (!process.WaitForExit(process.StartInfo.RedirectStandardInput ? 20000 : 0))
                process.Kill();
            process.WaitForExit();
            process.Dispose();
        }
        Directory.Delete(Root, true);
    }

    private static IEnumerable<int> ChildrenOf(int parent) =>
        Directory.GetDirectories("/proc").Select(Path.GetFileName).Where(name => name!.All(char.IsDigit)).Select(int.Parse!)
            .Where(pid => { try { return File.ReadAllText($"/proc/{pid}/stat").Split(')')[1].Split(' ')[2] == parent.ToString(); } catch (IOException) { return false; } })
            .ToList();
}
