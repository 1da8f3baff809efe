/*
 * Drives the calibration job over one QE_CALIBRATION channel while the fixture lists and then
 * removes the headset's HID, render and capture lines. Readiness and audio paths are polled with
 * GetSync. Each step is executed as a command and checked by the feature report the headset sends
 * back, which HeadsetListener reads on its own HID handle. A Calibrator then makes the calibration
 * file in-process from two wav files. Removing the lines must turn readiness back to 0 and report
 * the same audio paths as gone.
 */
using QECAL;
using QECommon;
using Xunit;

namespace Service.Tests;

/// <summary>
/// The calibration job on QE_CALIBRATION: a listed calibration headset (HID V3 with its speaker and microphone)
/// becomes ready for the client, which drives the calibration steps and makes the calibration file from its
/// recordings with the calibrator; the headset leaving makes it unready.
/// </summary>
[Collection("Service")]
public sealed class JobsCalibrationTests(ServiceFixture service)
{
    private static readonly string[] HEADSET =
    [
        "hid 0x0ECB 0x2129 /dev/hid-q950cal usagepage=0xFF12 usage=1 serial=CAL1",
        "render 0x0ECB 0x2129 q950cal-render",
        "capture 0x0ECB 0x2129 q950cal-capture",
    ];

    /// <summary>The headset's side: the features that it tells it was set (HID V3 notifications, command 3).</summary>
    private sealed class HeadsetListener : QEHID.Device
    {
        /// <summary>
        /// Filled on the HID input callback and drained by Next on the test thread, hence a
        /// thread-safe blocking collection.
        /// </summary>
        public readonly System.Collections.Concurrent.BlockingCollection<(ushort Feature, byte[] Value)> Set = new();

        protected override void OnInputReport(uint dataLength, IntPtr data)
        {
            byte[] d = new byte[dataLength];
            System.Runtime.InteropServices.Marshal.Copy(data, d, 0, d.Length);
            // Ignores a report that is shorter than 10 bytes, whose first byte is not 134, or
            // whose little-endian 16-bit value at bytes 3 and 4 is not 3.
            if (d.Length < 10 || d[0] != 134 || (d[3] | d[4] << 8) != 3)
            {
                return;
            }
            // Entries start at offset 10: a little-endian feature, a little-endian length, then
            // that many value bytes, clipped at the report's end. E.g. bytes 00 1D 01 00 01 give
            // feature 0x1D00 = 7424 with value [1]. A length that runs past the end moves o past
            // it, so the loop stops.
            for (int o = 10; o + 4 <= d.Length;)
            {
                int len = d[o + 2] | d[o + 3] << 8;
                Set.Add(((ushort)(d[o] | d[o + 1] << 8), d[(o + 4)..Math.Min(d.Length, o + 4 + len)]));
                o += 4 + len;
            }
        }

        public (ushort Feature, byte[] Value) Next()
        {
            // Waits up to 5 seconds for one entry and fails the test if none arrives. Each call
            // consumes one entry, in arrival order.
            Assert.True(Set.TryTake(out var item, 5000), "the headset was not set");
            return item;
        }
    }

    [Fact]
    public void CalibrationHeadsetIsReadyDrivenAndCalibrated()
    {
        QEIPC.Client ipc = service.Connect();
        var cal = new ClientIPC();
        try
        {
            Assert.True(cal.Start(ipc, "QE_CALIBRATION"));
            var ready = new CalibrationDeviceReadyProp.Client();
            byte value = 0xFF;
            Assert.True(ServiceFixture.WaitFor(() => ready.GetSync(cal, ref value, 500)));
            // Before any headset is listed, the job reports not ready (0).
            Assert.Equal(0, value);
            new CalibrationStartProp.Client().Execute(cal);   // no headset yet: nothing to start

            foreach (string line in HEADSET)
            {
                service.AddDevice(line);
            }
            Assert.True(ServiceFixture.WaitFor(() => ready.GetSync(cal, ref value, 500) && value == 1, 10000), "the headset did not become ready");
            var audio = new CalibrationAudioDeviceReadyProp.Client();
            CALIBRATION_DEVICE_INFO info = default;
            // Both audio paths must be filled. They are kept so they can be compared with the
            // paths reported when the headset leaves.
            Assert.True(ServiceFixture.WaitFor(() => audio.GetSync(cal, ref info, 500) && !string.IsNullOrEmpty(info.RenderDevicePath) && !string.IsNullOrEmpty(info.CaptureDevicePath)));

            var headset = new HeadsetListener();
            // The listener opens its own handle on the device path, so it receives the reports
            // that the service's commands cause.
            Assert.True(headset.Open("/dev/hid-q950cal"));
            new CalibrationStartProp.Client().Execute(cal);
            var set = headset.Next();
            Assert.Equal(7424, set.Feature);   // head tracking calibration started
            Assert.Equal(1, set.Value[0]);
            new CalibrationLeftEarPlaybackProp.Client().Execute(cal);
            Assert.Equal((ushort)7428, headset.Next().Feature);
            new CalibrationRightEarPlaybackProp.Client().Execute(cal);
            set = headset.Next();
            Assert.Equal(7428, set.Feature);   // microphone calibration: the right ear
            Assert.Equal(2, set.Value[0]);
            new CalibrationStopProp.Client().Execute(cal);
            set = headset.Next();
            Assert.Equal(7424, set.Feature);
            Assert.Equal(0, set.Value[0]);
            headset.Close();

            // The client measures its recordings of both sides and writes the calibration file.
            string folder = Directory.CreateDirectory(Path.Combine(service.Folder, "calibration")).FullName;
            string left = Path.Combine(folder, "left.wav"), right = Path.Combine(folder, "right.wav"), file = Path.Combine(folder, "headset.cal");
            File.WriteAllBytes(left, new byte[64]);
            File.WriteAllBytes(right, new byte[64]);
            var calibrator = new Calibrator();
            Assert.True(calibrator.Create("2026-12-18 12:00:00", folder, 1000));
            // A path with no file makes Measure return false, and the calls that follow show the
            // calibrator still works for both sides afterwards.
            Assert.False(calibrator.Measure(Path.Combine(folder, "missing.wav"), QEChannelSide.QE_SIDE_LEFT));
            Assert.True(calibrator.Measure(left, QEChannelSide.QE_SIDE_LEFT));
            Assert.True(calibrator.Measure(right, QEChannelSide.QE_SIDE_RIGHT));
            Assert.True(calibrator.GenerateCalFile(file));
            calibrator.Destory();
            Assert.Contains("sides=11", File.ReadAllText(file));

            service.RemoveDevice("/dev/hid-q950cal");
            service.RemoveDevice("q950cal-render");
            service.RemoveDevice("q950cal-capture");
            Assert.True(ServiceFixture.WaitFor(() => ready.GetSync(cal, ref value, 500) && value == 0, 10000), "the headset stayed ready");
            var unready = new CalibrationAudioDeviceUnreadyProp.Client();
            CALIBRATION_DEVICE_INFO gone = default;
            // The unready property must name the same render and capture paths that were reported
            // when the headset became ready.
            Assert.True(ServiceFixture.WaitFor(() => unready.GetSync(cal, ref gone, 500) && gone.RenderDevicePath == info.RenderDevicePath && gone.CaptureDevicePath == info.CaptureDevicePath), "the audio devices that left were not told");
        }
        finally
        {
            // The channel is stopped before its connection is destroyed, also when an assertion
            // has failed.
            cal.Stop();
            ipc.Destroy();
        }
    }
}
