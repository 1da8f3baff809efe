/*
 * Plays an animated GIF, or shows a single PNG image, from an embedded resource by decoding it
 * with a SkiaSharp codec and drawing frames onto an SKCanvasView. Setting Source builds a playback
 * session holding the codec, the per-frame delays and two bitmaps, and decodes frame 0 into it.
 * Setting IsRunning to true starts an async loop that waits for each frame's deadline, scaled so
 * one cycle lasts Length milliseconds. The loop decodes the next frame into the back bitmap, swaps
 * the bitmaps and asks the main thread to repaint. The paint handler draws the front bitmap
 * through a paint whose color filter follows Color, HueCumulation and LocalHue. The loop compares
 * itself against the current session so that a replaced session stops repainting and is disposed
 * once the loop ends.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using ELBELIA.Debug;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using Microsoft.Maui.Controls;
using SkiaSharp.Views.Maui.Controls;
using Colors = Microsoft.Maui.Graphics.Colors;

namespace ELBELIA.Components.Maui.Controls
{
    public class Gif : ContentView
    {
        /// <summary>
        /// Owns everything one loaded image needs to play, with two bitmaps used as a double
        /// buffer. The paint handler reads DisplayBitmap while the loop decodes into WorkBitmap,
        /// and SwapBuffers makes the new frame visible.
        /// </summary>
        private sealed class PlaybackSession : IDisposable
        {
            /// <summary>
            /// Set to 1 by the first Dispose call, so that later calls from ReleaseSession's
            /// continuation or the loop's finally block do nothing.
            /// </summary>
            private int m_Disposed;

            public PlaybackSession(
                SKCodec codec,
                MemoryStream codecStream,
                SKImageInfo gifInfo,
                SKCodecFrameInfo[]? pFrameInfos,
                int[] delays,
                int frameCount,
                uint nativeLength,
                SKBitmap workBitmap,
                SKBitmap displayBitmap)
            {
                Codec = codec;
                CodecStream = codecStream;
                GifInfo = gifInfo;
                FrameInfos = pFrameInfos;
                Delays = delays;
                FrameCount = frameCount;
                NativeLength = nativeLength;
                WorkBitmap = workBitmap;
                DisplayBitmap = displayBitmap;
                // Size of a whole bitmap buffer including row padding, used as the byte count when
                // the loop copies or clears WorkBitmap. For example, 400 row bytes times 100 rows
                // gives 40000.
                PixelBytes = (long)WorkBitmap.RowBytes * WorkBitmap.Height;
            }

            public SKCodec Codec { get; }

            public MemoryStream CodecStream { get; }

            public SKImageInfo GifInfo { get; }

            public SKCodecFrameInfo[]? FrameInfos { get; }

            public int[] Delays { get; }

            public int FrameCount { get; }

            public uint NativeLength { get; }

            public SKBitmap WorkBitmap { get; private set; }

            public SKBitmap DisplayBitmap { get; private set; }

            public long PixelBytes { get; }

            /// <summary>
            /// Index of the frame now held in DisplayBitmap once a swap has run; the loop uses it
            /// to pick the current deadline and the frame the next one may build on.
            /// </summary>
            public int FrameIndex { get; set; }

            public CancellationTokenSource? AnimationCts { get; set; }

            public Task? AnimationTask { get; set; }

            /// <summary>
            /// Decodes frame 0 into the back buffer and swaps it to the front, so after this call
            /// DisplayBitmap shows the first frame and FrameIndex matches it.
            /// </summary>
            public void DecodeFirstFrame()
            {
                FrameIndex = 0;
                Codec.GetPixels(GifInfo, WorkBitmap.GetPixels(), new SKCodecOptions(0));
                SwapBuffers();
            }

            public void SwapBuffers()
            {
                var pTemp = DisplayBitmap;
                DisplayBitmap = WorkBitmap;
                WorkBitmap = pTemp;
            }

            /// <summary>
            /// Cancels the running loop through its token and drops the source. The loop's own
            /// finally block also disposes AnimationCts, so both sides set the property back to
            /// null.
            /// </summary>
            public void CancelAnimation()
            {
                AnimationCts?.Cancel();
                AnimationCts?.Dispose();
                AnimationCts = null;
            }

            /// <summary>
            /// Cancels any loop before freeing the codec, its stream and both bitmaps.
            /// </summary>
            public void Dispose()
            {
                if (Interlocked.Exchange(ref m_Disposed, 1) != 0)
                {
                    return;
                }

                CancelAnimation();
                Codec.Dispose();
                CodecStream.Dispose();
                WorkBitmap.Dispose();
                DisplayBitmap.Dispose();
            }
        }

        public Gif()
        {
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// Sets the requested size and the loop flag, then hooks the same load and unload handlers
        /// as the parameterless constructor.
        /// </summary>
        public Gif(double with, double height, bool bLoopPlayback)
        {
            WidthRequest = with;
            HeightRequest = height;
            LoopPlayback = bLoopPlayback;

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        ~Gif()
        {
            StopGif();
            UnloadGif();

            Unloaded -= OnUnloaded;
            Loaded -= OnLoaded;
        }

        /// <summary>
        /// Attaches the canvas and its paint handler only while the view is loaded. OnUnloaded
        /// undoes both, so repeated load and unload cycles keep a single subscription.
        /// </summary>
        private void OnLoaded(
            object? pObject,
            EventArgs e
        )
        {
            m_SKCanvasView.PaintSurface += OnCanvasViewPaintSurface;
            Content = m_SKCanvasView;
        }

        private void OnUnloaded(
            object? pObject,
            EventArgs e
        )
        {
            Content = null;
            m_SKCanvasView.PaintSurface -= OnCanvasViewPaintSurface;
        }

        /// <summary>
        /// Setting IsRunning to false stops the loop, and the empty Source makes the Source
        /// callback unload the session.
        /// </summary>
        public void Clean()
        {
            IsRunning = false;
            Source = string.Empty;
        }

        /// <summary>
        /// The canvas is cleared on every paint, so it stays blank when no session is loaded.
        /// </summary>
        private void OnCanvasViewPaintSurface(
            object? pSender,
            SKPaintSurfaceEventArgs args
        )
        {
            SKCanvas pCanvas = args.Surface.Canvas;
            pCanvas.Clear();

            SKBitmap? pBitmap = m_pSession?.DisplayBitmap;
            if (pBitmap == null || !m_bLoaded)
            {
                return;
            }

            // Stretches the frame over the whole surface rectangle; m_SkPaint carries the color
            // filter built by UpdateColorFilter.
            pCanvas.DrawBitmap(pBitmap, args.Info.Rect, m_SkPaint);
        }

        /// <summary>
        /// Toggling this value starts or cancels the animation loop. Because propertyChanged runs
        /// only on a real change, setting true while already true does not restart playback.
        /// </summary>
        public static readonly BindableProperty IsRunningProperty =
            BindableProperty.Create(
                nameof(IsRunning),
                typeof(bool),
                typeof(Gif),
                default(bool),
                BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    HMDebug.Verify(bindable is Gif, "", "");
                    HMDebug.Verify(newValue is bool, "", "");

                    if ((bool)newValue)
                    {
                        ((Gif)bindable).StartAnimation();
                    }
                    else
                    {
                        ((Gif)bindable).StopAnimation();
                    }
                }
            );

        public bool IsRunning
        {
            get
            {
                HMDebug.Verify(
                    GetValue(IsRunningProperty) is bool,
                    "",
                    ""
                );

                return (bool)GetValue(IsRunningProperty);
            }

            set => SetValue(IsRunningProperty, value);
        }

        /// <summary>
        /// Any change rebuilds the color filter. A null color leaves the previous filter in place.
        /// </summary>
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(
                nameof(Color),
                typeof(Color),
                typeof(Gif),
                default(Color),
                BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    HMDebug.Verify(bindable is Gif, "", "");
                    ((Gif)bindable).UpdateColorFilter();
                }
            );

        public Color? Color
        {
            get
            {
                HMDebug.Verify(
                    GetValue(ColorProperty) is Color || GetValue(ColorProperty) is null,
                    "",
                    ""
                );
                return (Color?)GetValue(ColorProperty);
            }
            set => SetValue(ColorProperty, value);
        }

        /// <summary>
        /// A new value unloads the current session and loads the new resource. If playback was
        /// running, the stop-and-start pair launches a loop on the new session.
        /// </summary>
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(
                nameof(Source),
                typeof(string),
                typeof(Gif),
                defaultValue: "",
                BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    HMDebug.Verify(bindable is Gif, "", "");
                    HMDebug.Verify(newValue is string, "", "");

                    // An empty string only unloads the session, leaving a blank canvas.
                    if ((string)newValue == "")
                    {
                        ((Gif)bindable).UnloadGif();
                        return;
                    }

                    ((Gif)bindable).UnloadGif();
                    ((Gif)bindable).LoadGif();
                    if (((Gif)bindable).IsRunning)
                    {
                        ((Gif)bindable).StopAnimation();
                        ((Gif)bindable).StartAnimation();
                    }
                }
            );

        public string Source
        {
            get
            {
                HMDebug.Verify(
                    GetValue(SourceProperty) is string,
                    "",
                    ""
                );
                return (string)GetValue(SourceProperty);
            }
            set
            {
                SetValue(SourceProperty, value);
                // Queues a repaint after the property callback has swapped sessions, so the canvas
                // shows the new first frame or clears.
                MainThread.InvokeOnMainThreadAsync(() => { m_SKCanvasView.InvalidateSurface(); });
            }
        }

        /// <summary>
        /// Total milliseconds for one pass through all frames. Frame delays are scaled to fit this
        /// value when a loop starts, so a change restarts a running loop to rebuild the deadlines.
        /// </summary>
        public static readonly BindableProperty LengthProperty =
            BindableProperty.Create(
                nameof(Length),
                typeof(uint),
                typeof(Gif),
                DEFAULT_LENGTH,
                BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    HMDebug.Verify(bindable is Gif, "", "");
                    HMDebug.Verify(newValue is uint, "", "");
                    HMDebug.Verify((uint)newValue != 0, "", "");

                    if (((Gif)bindable).IsRunning)
                    {
                        ((Gif)bindable).StopAnimation();
                        ((Gif)bindable).StartAnimation();
                    }
                }
            );

        public uint Length
        {
            get
            {
                HMDebug.Verify(
                    GetValue(LengthProperty) is uint,
                    "",
                    ""
                );
                return (uint)GetValue(LengthProperty);
            }
            set => SetValue(LengthProperty, value);
        }

        /// <summary>
        /// Has no change callback. The loop reads it each time it reaches frame 0, so a change
        /// takes effect at the next wrap.
        /// </summary>
        public static readonly BindableProperty LoopPlaybackProperty =
            BindableProperty.Create(
                nameof(LoopPlayback),
                typeof(bool),
                typeof(Gif),
                true,
                BindingMode.OneWay
            );

        public bool LoopPlayback
        {
            get
            {
                HMDebug.Verify(
                    GetValue(LoopPlaybackProperty) is bool,
                    "",
                    ""
                );
                return (bool)GetValue(LoopPlaybackProperty);
            }
            set => SetValue(LoopPlaybackProperty, value);
        }

        /// <summary>
        /// Chooses between the hue-rotation filter (true) and the modulate blend filter (false) in
        /// UpdateColorFilter.
        /// </summary>
        public static readonly BindableProperty HueCumulationProperty =
            BindableProperty.Create(
                nameof(HueCumulation),
                typeof(bool),
                typeof(Gif),
                false,
                BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    HMDebug.Verify(bindable is Gif, "", "");
                    ((Gif)bindable).UpdateColorFilter();
                }
            );

        public bool HueCumulation
        {
            get
            {
                HMDebug.Verify(
                    GetValue( HueCumulationProperty ) is bool,
                    "",
                    ""
                );
                return (bool)GetValue(HueCumulationProperty);
            }
            set => SetValue(HueCumulationProperty, value);
        }


        /// <summary>
        /// Hue in degrees assumed for the source art. The hue rotation turns from this value toward
        /// the hue of Color.
        /// </summary>
        public static readonly BindableProperty LocalHueProperty =
            BindableProperty.Create(
                nameof(LocalHue),
                typeof(float),
                typeof(Gif),
                (float)0.0,
                BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    HMDebug.Verify(bindable is Gif, "", "");
                    ((Gif)bindable).UpdateColorFilter();
                }
            );

        public float LocalHue
        {
            get
            {
                HMDebug.Verify(
                    GetValue( LocalHueProperty ) is float,
                    "",
                    ""
                );
                return (float)GetValue(LocalHueProperty);
            }
            set => SetValue(LocalHueProperty, value);
        }

        /// <summary>
        /// Receives true when a non-looping animation ends or a single-frame image has been shown,
        /// and false when loading fails.
        /// </summary>
        public delegate void FinishedHandler(bool bComplete);

        /// <summary>
        /// True exactly when m_pSession is non-null; ReplaceSession keeps both in step.
        /// </summary>
        private bool m_bLoaded;

        private FinishedHandler? m_pFinished;

        /// <summary>
        /// Default cycle length in milliseconds, also the fallback when neither Length nor the file
        /// gives a duration.
        /// </summary>
        public const uint DEFAULT_LENGTH = 2000;

        private PlaybackSession? m_pSession;

        private readonly SKCanvasView m_SKCanvasView = new SKCanvasView();

        private SKPaint m_SkPaint = new SKPaint { IsAntialias = true, FilterQuality = SKFilterQuality.High };

        /// <summary>
        /// Builds a session from the resource named by Source, or returns null after reporting
        /// false to the finished callback. Failures from a missing resource or a decode error are
        /// caught below and reported the same way.
        /// </summary>
        private PlaybackSession? CreateSession()
        {
            HMDebug.Verify(Source != null, "", "");

            try
            {
                using (Stream pStream = MainAssembly.GetResourceFileStream(Source))
                {
                    // The resource stream is disposed at the end of this using block, while the
                    // codec decodes later frames from its stream. The data is therefore copied
                    // into a MemoryStream whose ownership passes to the session.
                    var codecStream = new MemoryStream();
                    pStream.CopyTo(codecStream);
                    codecStream.Seek(0, SeekOrigin.Begin);

                    SKCodec? pCodec = SKCodec.Create(codecStream);
                    if (pCodec == null)
                    {
                        codecStream.Dispose();
                        m_pFinished?.Invoke(false);
                        return null;
                    }

                    SKImageInfo gifInfo;
                    SKCodecFrameInfo[]? pFrameInfo;
                    int[] delays;
                    int iFrameCount;
                    uint nativeLength;

                    // A PNG is treated as a single still frame with no duration, decoded as
                    // Bgra8888. Any other format must report at least one frame.
                    if (pCodec.EncodedFormat == SKEncodedImageFormat.Png)
                    {
                        gifInfo = pCodec.Info.WithColorType(SKColorType.Bgra8888);
                        iFrameCount = 1;
                        pFrameInfo = pCodec.FrameInfo;
                        delays = new[] { 0 };
                        nativeLength = 0;
                    }
                    else
                    {
                        if (pCodec.FrameCount == 0)
                        {
                            codecStream.Dispose();
                            m_pFinished?.Invoke(false);
                            pCodec.Dispose();
                            return null;
                        }

                        HMDebug.Verify(
                            pCodec.Info.ColorType == SKColorType.Rgba8888 ||
                            pCodec.Info.ColorType == SKColorType.Bgra8888,
                            "",
                            ""
                        );

                        gifInfo = pCodec.Info;
                        pFrameInfo = pCodec.FrameInfo;
                        iFrameCount = pCodec.FrameCount;
                        var FrameDelays = new int[iFrameCount];
                        var iTotalMs = 0;
                        for (var i = 0; i < iFrameCount; i++)
                        {
                            // Each frame lasts at least 20 ms, so a zero-duration frame counts as
                            // 20. For durations of 0, 100 and 100, the delays are 20, 100 and 100
                            // and nativeLength is 220.
                            FrameDelays[i] = Math.Max(pFrameInfo[i].Duration, 20);
                            iTotalMs += FrameDelays[i];
                        }

                        nativeLength = (uint)iTotalMs;
                        delays = FrameDelays;
                    }

                    // Both bitmaps use the codec's image info, so their pixel layouts match and
                    // SwapBuffers can exchange them freely.
                    var pWorkBitmap = new SKBitmap(gifInfo);
                    var pDisplayBitmap = new SKBitmap(gifInfo);
                    var session = new PlaybackSession(
                        pCodec,
                        codecStream,
                        gifInfo,
                        pFrameInfo,
                        delays,
                        iFrameCount,
                        nativeLength,
                        pWorkBitmap,
                        pDisplayBitmap);

                    // Frame 0 is decoded now, so the image appears as soon as the source loads,
                    // before any playback starts.
                    session.DecodeFirstFrame();

                    return session;
                }
            }
            catch (Exception)
            {
                m_pFinished?.Invoke(false);
                return null;
            }
        }

        /// <summary>
        /// Turns the per-frame delays into cumulative deadlines in milliseconds from the start of a
        /// cycle, scaled so the last deadline is close to Length. For delays of 100, 100 and 200
        /// (native 400) and a Length of 2000, the scale is 5 and the deadlines are 500, 1000 and
        /// 2000.
        /// </summary>
        private double[] BuildFrameDeadlinesMs(PlaybackSession session)
        {
            if (session.FrameCount <= 1 || session.Delays.Length == 0)
            {
                return new double[] { 0 };
            }

            var iLength = Length > 0
                ? Length
                : session.NativeLength > 0
                    ? session.NativeLength
                    : DEFAULT_LENGTH;
            var dScale = session.NativeLength > 0
                ? (double)iLength / session.NativeLength
                : 1.0;

            var pDeadlines = new double[session.Delays.Length];
            var dCurrent = 0.0;
            for (var i = 0; i < session.Delays.Length; i++)
            {
                // Each step adds at least 1 ms, so deadlines strictly increase even under a tiny
                // scale. A 20 ms delay at scale 0.01 would be 0.2 and becomes 1.
                dCurrent += Math.Max(session.Delays[i] * dScale, 1.0);
                pDeadlines[i] = dCurrent;
            }

            return pDeadlines;
        }

        private void LoadGif()
        {
            ReplaceSession(CreateSession());
        }

        /// <summary>
        /// Publishes the new session before releasing the old one, so a running loop sees that it
        /// is no longer current and stops repainting.
        /// </summary>
        private void ReplaceSession(PlaybackSession? pNewSession)
        {
            var pOldSession = m_pSession;
            m_pSession = pNewSession;
            m_bLoaded = pNewSession != null;
            ReleaseSession(pOldSession);
        }

        /// <summary>
        /// If the old session's loop is still running, disposal is deferred until that task ends so
        /// the loop never touches freed bitmaps or a freed codec.
        /// </summary>
        private static void ReleaseSession(PlaybackSession? pSession)
        {
            if (pSession == null)
            {
                return;
            }

            pSession.CancelAnimation();
            if (pSession.AnimationTask == null || pSession.AnimationTask.IsCompleted)
            {
                pSession.Dispose();
                return;
            }

            pSession.AnimationTask.ContinueWith(
                _ => pSession.Dispose(),
                TaskScheduler.Default);
        }

        private void UnloadGif()
        {
            ReplaceSession(null);
        }

        /// <summary>
        /// Restarts playback from frame 0 on the current session. If its previous loop was
        /// cancelled but has not finished yet, a fresh session is built instead, because the old
        /// loop may still be decoding into the old bitmaps.
        /// </summary>
        private void StartAnimation()
        {
            var pSession = m_pSession;
            if (pSession == null || !m_bLoaded)
            {
                return;
            }

            if (pSession.AnimationTask is { IsCompleted: false })
            {
                // A live, uncancelled loop means playback is already running, so nothing changes.
                if (pSession.AnimationCts != null && !pSession.AnimationCts.IsCancellationRequested)
                {
                    return;
                }

                var pNewSession = CreateSession();
                if (pNewSession == null)
                {
                    return;
                }

                ReplaceSession(pNewSession);
                pSession = pNewSession;
            }

            pSession.DecodeFirstFrame();
            // Drops any leftover token source before creating the one for the new loop.
            pSession.CancelAnimation();
            pSession.AnimationCts = new CancellationTokenSource();
            MainThread.BeginInvokeOnMainThread(() =>
            {
                m_SKCanvasView.InvalidateSurface();
            });
            // The task is not awaited; its finally block clears AnimationTask and AnimationCts
            // when the loop ends.
            var task = AnimateAsync(pSession, pSession.AnimationCts.Token);
            pSession.AnimationTask = task;
        }

        private void StopAnimation()
        {
            m_pSession?.CancelAnimation();
        }

        /// <summary>
        /// Drives playback for one session. On each pass it waits until the current frame's
        /// deadline and decodes the next frame into the back buffer. It then swaps buffers and,
        /// while the session is still current, queues a repaint.
        /// </summary>
        private async Task AnimateAsync(PlaybackSession session, CancellationToken token)
        {
            try
            {
                // A single frame needs no loop, so the finished callback fires at once unless
                // playback was cancelled or the session was replaced.
                if (session.FrameCount <= 1)
                {
                    if (!token.IsCancellationRequested && ReferenceEquals(m_pSession, session))
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            m_pFinished?.Invoke(true);
                        });
                    }

                    return;
                }

                var FrameDeadlines = BuildFrameDeadlinesMs(session);
                var iElapsedMs = Stopwatch.StartNew();

                while (!token.IsCancellationRequested && session.Delays.Length > 0 && session.FrameInfos != null)
                {
                    // The deadline is the end time of the frame now on screen, measured from the
                    // cycle's stopwatch. When that time has already passed, the next frame is
                    // decoded without waiting.
                    var dTargetMs = FrameDeadlines[session.FrameIndex];
                    var dDelay = dTargetMs - iElapsedMs.Elapsed.TotalMilliseconds;
                    if (dDelay > 0.0)
                    {
                        // The delay is rounded up so the wait never ends before the deadline.
                        // Cancellation makes Task.Delay throw, which the catch below absorbs.
                        await Task.Delay((int)Math.Ceiling(dDelay), token);
                    }

                    if (token.IsCancellationRequested)
                    {
                        break;
                    }

                    // Wraps from the last frame back to 0. RequiredFrame is the earlier frame the
                    // next one draws over. It is kept only when that frame is the one on screen
                    // now; otherwise it becomes -1 and the frame is decoded on its own.
                    var nextFrameIndex = (session.FrameIndex + 1) % session.FrameCount;
                    var requiredFrame = session.FrameInfos[nextFrameIndex].RequiredFrame;
                    if (requiredFrame != session.FrameIndex)
                    {
                        requiredFrame = -1;
                    }
                    unsafe
                    {
                        // When building on the previous frame, the visible pixels are copied into
                        // the back buffer first. Otherwise the buffer is zeroed, so the frame
                        // starts from transparent pixels.
                        if (requiredFrame >= 0)
                        {
                            Buffer.MemoryCopy(
                                session.DisplayBitmap.GetPixels().ToPointer(),
                                session.WorkBitmap.GetPixels().ToPointer(),
                                session.PixelBytes,
                                session.PixelBytes);
                        }
                        else
                        {
                            new Span<byte>(session.WorkBitmap.GetPixels().ToPointer(),
                                           (int)session.PixelBytes).Clear();
                        }
                    }

                    session.Codec.GetPixels(
                        session.GifInfo,
                        session.WorkBitmap.GetPixels(),
                        new SKCodecOptions(nextFrameIndex, requiredFrame));

                    session.FrameIndex = nextFrameIndex;
                    // After the swap, DisplayBitmap holds the new frame and FrameIndex matches it.
                    session.SwapBuffers();

                    if (ReferenceEquals(m_pSession, session))
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            m_SKCanvasView.InvalidateSurface();
                        });
                    }

                    // Without looping, playback stops on the first wrap back to frame 0, with
                    // frame 0 left on screen. The finished callback is only reported for the
                    // current session.
                    if (!LoopPlayback && session.FrameIndex == 0)
                    {
                        if (ReferenceEquals(m_pSession, session))
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                m_pFinished?.Invoke(true);
                            });
                        }

                        break;
                    }

                    // Each cycle's deadlines are measured from the wrap, so the stopwatch restarts
                    // whenever frame 0 comes back.
                    if (session.FrameIndex == 0)
                    {
                        iElapsedMs.Restart();
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // Clears the session's loop state so StartAnimation and ReleaseSession treat the
                // loop as finished.
                session.AnimationCts?.Dispose();
                session.AnimationCts = null;
                session.AnimationTask = null;

                // A session that was replaced while this loop ran is disposed here. Dispose
                // ignores the call if ReleaseSession's continuation also runs.
                if (!ReferenceEquals(m_pSession, session))
                {
                    session.Dispose();
                }
            }
        }

        /// <summary>
        /// The properties are set in order. The callback is stored before Source so load failures
        /// reach it, Source loads the session, and IsRunning is set last to start the loop.
        /// </summary>
        public void StartGif(
            string source,
            Color color,
            uint length = DEFAULT_LENGTH,
            bool bHueCumulation = false,
            float localHue = 0.0f,
            bool bLoopPlayback = false,
            FinishedHandler? pFinished = null
        )
        {
            HMDebug.Verify(m_pFinished == null, "", "");

            Color = color;
            Length = length;
            HueCumulation = bHueCumulation;
            LocalHue = localHue;
            LoopPlayback = bLoopPlayback;
            m_pFinished = pFinished;
            Source = source;
            IsRunning = true;
        }

        /// <summary>
        /// Uses the file's own total duration as Length, so frames play at their encoded timing
        /// (scale 1.0), or DEFAULT_LENGTH when none is known.
        /// </summary>
        public void StartGif(bool bLoopPlayback = false)
        {
            Length = m_pSession != null && m_pSession.NativeLength != 0
                ? m_pSession.NativeLength
                : DEFAULT_LENGTH;
            LoopPlayback = bLoopPlayback;
            IsRunning = true;
        }

        /// <summary>
        /// Clearing the callback keeps a loop that is ending from reporting completion after
        /// playback was stopped.
        /// </summary>
        public void StopGif()
        {
            IsRunning = false;
            m_pFinished = null;
            StopAnimation();
        }

        /// <summary>
        /// Cancels playback and shows frame 0 without changing IsRunning.
        /// </summary>
        public void ResetFrame()
        {
            var pSession = m_pSession;
            if (pSession == null || !m_bLoaded)
            {
                return;
            }

            pSession.CancelAnimation();
            pSession.DecodeFirstFrame();
            MainThread.BeginInvokeOnMainThread(() =>
            {
                m_SKCanvasView.InvalidateSurface();
            });
        }

        /// <summary>
        /// Rebuilds the paint's color filter from the current color properties. With HueCumulation,
        /// the color's hue (0 to 1, scaled to degrees) becomes the target of a rotation from
        /// LocalHue. Otherwise the color multiplies every pixel's channels.
        /// </summary>
        private void UpdateColorFilter()
        {
            if (Color == null)
            {
                return;
            }

            if (HueCumulation)
            {
                m_SkPaint.ColorFilter = GetSKColorFilter(LocalHue, Color.GetHue() * 360);
            }
            else
            {
                m_SkPaint.ColorFilter = SKColorFilter.CreateBlendMode(
                    Color.ToSKColor(),
                    SKBlendMode.Modulate
                );
            }

            m_SkPaint.FilterQuality = SKFilterQuality.High;
        }

        /// <summary>
        /// The angle is reduced to the range -180 to 180 so the rotation takes the shorter way. For
        /// a target of 30 and a current hue of 350: -320 % 360 is -320, plus 540 gives 220, 220 %
        /// 360 is 220, and minus 180 gives 40 degrees.
        /// </summary>
        private SKColorFilter GetSKColorFilter(float currentHue, float targetHue)
        {
            // Calculate the hue rotation angle
            var hueRotation = ((targetHue - currentHue) % 360 + 540) % 360 - 180;
            // Convert the rotation angle to radians
            var angle = hueRotation * (float)Math.PI / 180;
            // Calculate the cosine and sine values of the rotation angle
            var cosA = MathF.Cos(angle);
            var sinA = MathF.Sin(angle);

            // Construct the color matrix for hue rotation
            var matrix = new[]
            {
                // R'
                0.213f + (cosA * 0.787f) - (sinA * 0.213f), 0.715f - (cosA * 0.715f) - (sinA * 0.715f), 0.072f - (cosA * 0.072f) + (sinA * 0.928f), 0.0f, 0.0f,
                // G'
                0.213f - (cosA * 0.213f) + (sinA * 0.143f), 0.715f + (cosA * 0.285f) + (sinA * 0.14f), 0.072f - (cosA * 0.072f) - (sinA * 0.283f), 0.0f, 0.0f,
                // B'
                0.213f - (cosA * 0.213f) - (sinA * 0.787f), 0.715f - (cosA * 0.715f) + (sinA * 0.715f), 0.072f + (cosA * 0.928f) + (sinA * 0.072f), 0.0f, 0.0f,
                // A'
                0.0f, 0.0f, 0.0f, 1.0f, 0.0f
            };

            // The matrix has 4 rows of 5 entries. Alpha passes through unchanged and no offsets
            // are added.
            return SKColorFilter.CreateColorMatrix(matrix);
        }
    }
}
