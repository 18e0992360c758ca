/*
 * Shows a developer-GUI window of runtime statistics pulled from a shared profiler manager.
 * Initialize checks a settings flag, registers the window and can subscribe at once. Subscribe
 * asks the manager for one profiler per metric, and Unsubcribe hands them back. Each LateUpdate
 * rebuilds a rich-text block from the subscribed profilers into guiText, in a compact or verbose
 * layout chosen by minimised. Render draws the control buttons and that cached text, and
 * GetWindowSize reports a width that also follows minimised.
 */
using System.Text;
using DorvaTix;
using DorvaTix.Profilers;
using Jalvorix.Configuration;
using UnityEngine;

public class JalvorixProfilerViewer : MonoBehaviour, IDeveloperGUIWindow
{
    /// <summary>
    /// Source of every profiler instance; Subscribe and Unsubcribe both go through it.
    /// </summary>
    [SerializeField] private JalvorixProfilerManager jalvorixProfiler;
    /// <summary>
    /// When true, Initialize subscribes at once instead of waiting for the Subscribe button.
    /// </summary>
    [SerializeField] private bool subscribeOnInitialize = false;
    /// <summary>
    /// Picks the compact text layout and the narrower window; it is toggled by Render's buttons and
    /// read by LateUpdate, GetTimeString and GetWindowSize.
    /// </summary>
    [SerializeField] private bool minimised = false;

    /// <summary>
    /// Set only when Initialize gets past the settings check; until then LateUpdate builds nothing.
    /// </summary>
    private bool _hasInitialized;
    /// <summary>
    /// Passed to the four log-count profilers when Subscribe creates them, so it must be stored
    /// before Subscribe runs.
    /// </summary>
    private ILogMessageReceiver _logMessageReceiver;
    
    /// <summary>
    /// One field per metric; each stays null until the first Subscribe and is only read while
    /// isSubscribed is true.
    /// </summary>
    private GCCollectTimeProfiler gcCollectTimeProfiler;
    private GCCollectGen0AmountProfiler gcCollectGen0AmountProfiler;
    private GCCollectGen1AmountProfiler gcCollectGen1AmountProfiler;
    private GCCollectGen2AmountProfiler gcCollectGen2AmountProfiler;
    private MainThreadTimeProfiler mainThreadTimeProfiler;
    private GCReservedMemoryProfiler gcReservedMemoryProfiler;
    private GCUsedMemoryProfiler gcUsedMemoryProfiler;
    private SystemUsedMemoryProfiler systemUsedMemoryProfiler;
    private TotalReservedMemoryProfiler totalReservedMemoryProfiler;
    private TotalUsedMemoryProfiler totalUsedMemoryProfiler;
    private PlayerLoopTimeProfiler playerLoopTimeProfiler;
    private BatchesCountProfiler batchesCountProfiler;
    private DrawCallsCountProfiler drawCallsCountProfiler;
    private SetPassCallsCountProfiler setPassCallsCountProfiler;
    private CameraRenderTimeProfiler cameraRenderTimeProfiler;
    private TrianglesCountProfiler trianglesCountProfiler;
    private VerticesCountProfiler verticesCountProfiler;
    private LogMessageCountProfiler logMessageCountProfiler;
    private WarningMessageCountProfiler warningMessageCountProfiler;
    private ErrorMessageCountProfiler errorMessageCountProfiler;
    private ExceptionMessageCountProfiler exceptionMessageCountProfiler;
    private FPSProfiler fpsProfiler;
        
    /// <summary>
    /// Built in LateUpdate and drawn by Render, so the label always shows the text from the most
    /// recent rebuild.
    /// </summary>
    private string guiText;
    /// <summary>
    /// Gates LateUpdate's profiler reads and decides which subscription button Render draws.
    /// </summary>
    private bool isSubscribed;
    /// <summary>
    /// Label style with rich text on, so the size and bold tags from Header and Section show as
    /// formatting instead of literal text.
    /// </summary>
    private GUIStyle richTextStyle;

    /// <summary>
    /// Reused across frames; LateUpdate clears it before each rebuild.
    /// </summary>
    StringBuilder stringBuilder = new StringBuilder();

    /// <summary>
    /// Verbose time layout: average, min and max in milliseconds, then the sample capacity in
    /// brackets; GetTimeString fills the four slots.
    /// </summary>
    const string timeStringFormat   = "avg|min|max [#sample] {0}ms | {1}ms | {2}ms [{3}]";
    /// <summary>
    /// Compact variant used while minimised, printing for example 16.60/15.20/18.40ms [100].
    /// </summary>
    const string smallTimeStringFormat = "{0}/{1}/{2}ms [{3}]";
    
    /// <summary>
    /// Rich-text point sizes used by Header and Section.
    /// </summary>
    private int headerSize = 14;
    private int sectionSize = 12;
    
    /// <summary>
    /// Must run before the viewer shows anything. With the setting off it disables the behaviour
    /// and returns, leaving _hasInitialized false and no window registered. A
    /// DeveloperGUIWindowManager must already exist in the scene for registration.
    /// </summary>
    public void Initialize(ILogMessageReceiver logMessageReceiver)
    {
        _logMessageReceiver = logMessageReceiver;
        // Opt-in flag; when the setting is absent the default false keeps the viewer off.
        var enableStats = SettingsManager.Current.GetValue("JalvorixProfiler.EnableStudioProfilerGUI", false);

        if (!enableStats)
        {
            enabled = false; // Disable the behaviour to prevent it from being rendered.
            return;
        }

        // Find the developerGUIWindowManager and register a window.
        FindObjectOfType<DeveloperGUIWindowManager>().RegisterWindow(this, "Profiler");
        
        // Runs only after _logMessageReceiver is stored above, because the log-count profilers are
        // built from it.
        if (subscribeOnInitialize)
        {
            Subscribe();
        }

        // Set last, so LateUpdate starts producing text only after registration and any
        // subscription are done.
        _hasInitialized = true;
    }
    
    /// <summary>
    /// Rebuilds the whole display string from scratch each frame; Render only draws the result.
    /// </summary>
    private void LateUpdate()
    {
        if (!_hasInitialized)
            return;
        
        stringBuilder.Clear();
        
        // Profiler fields are null before Subscribe, so they are only touched inside this branch.
        if (isSubscribed)
        {
            // Compact layout with the same metrics as the verbose branch, but without column
            // captions and with the short time format.
            if (minimised)
            {
                stringBuilder.AppendLine(Header("Jalvorix Profiler Window")).AppendLine();
                
                stringBuilder.AppendLine(Section("Main Stats"));
                stringBuilder.AppendLine("Main Thread: " + GetTimeString(mainThreadTimeProfiler));
                stringBuilder.AppendLine("Player Loop: " + GetTimeString(playerLoopTimeProfiler));
                // FPS values are the average, 1% and 0.1% figures, followed by the sample
                // capacity.
                stringBuilder.AppendLine(
                    $"FPS: {fpsProfiler.AverageFPS} | {fpsProfiler.OnePercentFPS} | {fpsProfiler.Zero1PercentFps} [{fpsProfiler.m_fpsSamplesCapacity}]");
                // Log counts by severity, suffixed l, w, er and ex.
                stringBuilder.AppendLine(
                    $"Logs: {logMessageCountProfiler.currentValue}l | {warningMessageCountProfiler.currentValue}w | {errorMessageCountProfiler.currentValue}er | {exceptionMessageCountProfiler.currentValue}ex");
                stringBuilder.AppendLine();

                stringBuilder.AppendLine(Section("Garbage Collection"));
                stringBuilder.AppendLine("Collect Time: " + GetTimeString(gcCollectTimeProfiler));
                // Collection counts for generations 0, 1 and 2 in that order.
                stringBuilder.AppendLine($"Collections: {gcCollectGen0AmountProfiler.currentValue} | {gcCollectGen1AmountProfiler.currentValue} | {gcCollectGen2AmountProfiler.currentValue}");
                stringBuilder.AppendLine();

                stringBuilder.AppendLine(Section("Memory"));
                // Dividing by 1024*1024 shows megabytes, so 52428800 prints as 50. No reserved
                // profiler is subscribed for system memory, so that column reads N/A.
                stringBuilder.AppendLine($"System: {systemUsedMemoryProfiler.currentValue / (1024 * 1024)} MB | N/A");
                stringBuilder.AppendLine($"GC: {gcUsedMemoryProfiler.currentValue / (1024 * 1024)} MB | {gcReservedMemoryProfiler.currentValue / (1024 * 1024)} MB");
                stringBuilder.AppendLine($"Total: {totalUsedMemoryProfiler.currentValue / (1024 * 1024)} MB | {totalReservedMemoryProfiler.currentValue / (1024 * 1024)} MB");
                stringBuilder.AppendLine();

                stringBuilder.AppendLine(Section("Rendering"));
                // Camera render time is printed with four decimals instead of the default two.
                stringBuilder.AppendLine("Camera Render: " + GetTimeString(cameraRenderTimeProfiler, 4));
                stringBuilder.Append($"Batches: {batchesCountProfiler.currentValue} ");
                stringBuilder.Append($"Draw Calls: {drawCallsCountProfiler.currentValue} ");
                stringBuilder.AppendLine($"SetPass Calls: {setPassCallsCountProfiler.currentValue}");
                // Counts are shown in thousands with two decimals, so 123456 triangles prints as
                // 123.46K.
                stringBuilder.AppendLine($"Triangles: {trianglesCountProfiler.currentValue / 1000f:F2}K Vertices: {verticesCountProfiler.currentValue / 1000f:F2}K");
            }
            else
            {
                // Verbose layout: each line carries captions that name its columns.
                stringBuilder.AppendLine(Header("Jalvorix Profiler Window")).AppendLine();
                
                stringBuilder.AppendLine(Section("Main Stats"));
                stringBuilder.AppendLine("Main Thread: " + GetTimeString(mainThreadTimeProfiler));
                stringBuilder.AppendLine("Player Loop: " + GetTimeString(playerLoopTimeProfiler));
                stringBuilder.AppendLine($"FPS: avg | 1% | 0.1% [#samples] {fpsProfiler.AverageFPS} | {fpsProfiler.OnePercentFPS} | {fpsProfiler.Zero1PercentFps} [{fpsProfiler.m_fpsSamplesCapacity}]");
                stringBuilder.AppendLine($"Logs: log | warning | error | exception {logMessageCountProfiler.currentValue} | {warningMessageCountProfiler.currentValue} | {errorMessageCountProfiler.currentValue} | {exceptionMessageCountProfiler.currentValue}");
                stringBuilder.AppendLine();

                stringBuilder.AppendLine(Section("Garbage Collection"));
                stringBuilder.AppendLine("Collect Time: " + GetTimeString(gcCollectTimeProfiler));
                stringBuilder.AppendLine($"Collections: gen 0 | 1 | 2 {gcCollectGen0AmountProfiler.currentValue} | {gcCollectGen1AmountProfiler.currentValue} | {gcCollectGen2AmountProfiler.currentValue}");
                stringBuilder.AppendLine();

                stringBuilder.AppendLine(Section("Memory"));
                stringBuilder.AppendLine($"System Used | Reserved Memory: {systemUsedMemoryProfiler.currentValue / (1024 * 1024)} MB | N/A");
                stringBuilder.AppendLine($"GC Used | Reserved Memory: {gcUsedMemoryProfiler.currentValue / (1024 * 1024)} MB | {gcReservedMemoryProfiler.currentValue / (1024 * 1024)} MB");
                stringBuilder.AppendLine($"Total Used | Reserved Memory: {totalUsedMemoryProfiler.currentValue / (1024 * 1024)} MB | {totalReservedMemoryProfiler.currentValue / (1024 * 1024)} MB");
                stringBuilder.AppendLine();

                stringBuilder.AppendLine(Section("Rendering"));
                stringBuilder.AppendLine("Camera Render: " + GetTimeString(cameraRenderTimeProfiler, 4));
                stringBuilder.Append($"Batches: {batchesCountProfiler.currentValue} ");
                stringBuilder.Append($"Draw Calls: {drawCallsCountProfiler.currentValue} ");
                stringBuilder.AppendLine($"SetPass Calls: {setPassCallsCountProfiler.currentValue}");
                stringBuilder.AppendLine($"Triangles: {trianglesCountProfiler.currentValue / 1000f:F2}K Vertices: {verticesCountProfiler.currentValue / 1000f:F2}K");
            }
        }
        else
        {
            // Without subscriptions only the header and a prompt are shown.
            stringBuilder.AppendLine(Header("Jalvorix Profiler Window")).AppendLine();
            stringBuilder.AppendLine($"Please subscribe first.");
        }

        guiText = stringBuilder.ToString();
    }

    /// <summary>
    /// Wraps text in rich-text size and bold tags at headerSize.
    /// </summary>
    private string Header(string text)
    {
        return $"<size={headerSize}><b>{text}</b></size>";
    }

    /// <summary>
    /// Same wrapping as Header, at the smaller sectionSize.
    /// </summary>
    private string Section(string text)
    {
        return $"<size={sectionSize}><b>{text}</b></size>";
    }
    
    /// <summary>
    /// Asks the manager for one profiler per metric. Most are requested by type alone; the four log
    /// counters come from factories that pass _logMessageReceiver to their constructors.
    /// </summary>
    private void Subscribe()
    {
        gcCollectTimeProfiler = jalvorixProfiler.Subscribe<GCCollectTimeProfiler>();
        gcCollectGen0AmountProfiler = jalvorixProfiler.Subscribe<GCCollectGen0AmountProfiler>();
        gcCollectGen1AmountProfiler = jalvorixProfiler.Subscribe<GCCollectGen1AmountProfiler>();
        gcCollectGen2AmountProfiler = jalvorixProfiler.Subscribe<GCCollectGen2AmountProfiler>();
        mainThreadTimeProfiler = jalvorixProfiler.Subscribe<MainThreadTimeProfiler>();
        gcReservedMemoryProfiler = jalvorixProfiler.Subscribe<GCReservedMemoryProfiler>();
        gcUsedMemoryProfiler = jalvorixProfiler.Subscribe<GCUsedMemoryProfiler>();
        systemUsedMemoryProfiler = jalvorixProfiler.Subscribe<SystemUsedMemoryProfiler>();
        totalReservedMemoryProfiler = jalvorixProfiler.Subscribe<TotalReservedMemoryProfiler>();
        totalUsedMemoryProfiler = jalvorixProfiler.Subscribe<TotalUsedMemoryProfiler>();
        playerLoopTimeProfiler = jalvorixProfiler.Subscribe<PlayerLoopTimeProfiler>();
        batchesCountProfiler = jalvorixProfiler.Subscribe<BatchesCountProfiler>();
        drawCallsCountProfiler = jalvorixProfiler.Subscribe<DrawCallsCountProfiler>();
        setPassCallsCountProfiler = jalvorixProfiler.Subscribe<SetPassCallsCountProfiler>();
        cameraRenderTimeProfiler = jalvorixProfiler.Subscribe<CameraRenderTimeProfiler>();
        trianglesCountProfiler = jalvorixProfiler.Subscribe<TrianglesCountProfiler>();
        verticesCountProfiler = jalvorixProfiler.Subscribe<VerticesCountProfiler>();
        logMessageCountProfiler =  jalvorixProfiler.Subscribe(() => new LogMessageCountProfiler(_logMessageReceiver));
        warningMessageCountProfiler =  jalvorixProfiler.Subscribe(() => new WarningMessageCountProfiler(_logMessageReceiver));
        errorMessageCountProfiler =  jalvorixProfiler.Subscribe(() => new ErrorMessageCountProfiler(_logMessageReceiver));
        exceptionMessageCountProfiler =  jalvorixProfiler.Subscribe(() => new ExceptionMessageCountProfiler(_logMessageReceiver));
        fpsProfiler = jalvorixProfiler.Subscribe<FPSProfiler>();

        // Set only after every profiler field has been assigned.
        isSubscribed = true;
    }

    /// <summary>
    /// Returns each profiler to the manager. The fields keep their references, but isSubscribed
    /// false stops LateUpdate from reading them.
    /// </summary>
    private void Unsubcribe()
    {
        jalvorixProfiler.Unsubscribe(gcCollectTimeProfiler);
        jalvorixProfiler.Unsubscribe(gcCollectGen0AmountProfiler);
        jalvorixProfiler.Unsubscribe(gcCollectGen1AmountProfiler);
        jalvorixProfiler.Unsubscribe(gcCollectGen2AmountProfiler);
        jalvorixProfiler.Unsubscribe(mainThreadTimeProfiler);
        jalvorixProfiler.Unsubscribe(gcReservedMemoryProfiler);
        jalvorixProfiler.Unsubscribe(gcUsedMemoryProfiler);
        jalvorixProfiler.Unsubscribe(systemUsedMemoryProfiler);
        jalvorixProfiler.Unsubscribe(totalReservedMemoryProfiler);
        jalvorixProfiler.Unsubscribe(totalUsedMemoryProfiler);
        jalvorixProfiler.Unsubscribe(playerLoopTimeProfiler);
        jalvorixProfiler.Unsubscribe(batchesCountProfiler);
        jalvorixProfiler.Unsubscribe(drawCallsCountProfiler);
        jalvorixProfiler.Unsubscribe(setPassCallsCountProfiler);
        jalvorixProfiler.Unsubscribe(cameraRenderTimeProfiler);
        jalvorixProfiler.Unsubscribe(trianglesCountProfiler);
        jalvorixProfiler.Unsubscribe(verticesCountProfiler);
        jalvorixProfiler.Unsubscribe(logMessageCountProfiler);
        jalvorixProfiler.Unsubscribe(warningMessageCountProfiler);
        jalvorixProfiler.Unsubscribe(errorMessageCountProfiler);
        jalvorixProfiler.Unsubscribe(exceptionMessageCountProfiler);
        jalvorixProfiler.Unsubscribe(fpsProfiler);

        isSubscribed = false;
    }

    /// <summary>
    /// Multiplies average, min and max from the profiler's samples by 1e-6 to get the milliseconds
    /// the formats label. For example, 16600000 becomes 16.60 with two decimals, and sampleCapacity
    /// fills the bracketed count.
    /// </summary>
    private string GetTimeString(BaseTimeProfiler timeProfiler, int decimals = 2)
    {
        // minimised picks the compact format over the verbose one.
        return string.Format(minimised ? smallTimeStringFormat : timeStringFormat, 
            (timeProfiler.GetAverageInSamples() * 1e-6f).ToString($"F{decimals}") ?? "", 
            (timeProfiler.GetMinInSamples() * 1e-6f).ToString($"F{decimals}") ?? "", 
            (timeProfiler.GetMaxInSamples() * 1e-6f).ToString($"F{decimals}") ?? "", 
            timeProfiler.sampleCapacity);
    }

    /// <summary>
    /// Width follows minimised, 290 when compact and 480 when verbose; height is always 342.
    /// </summary>
    public Vector2 GetWindowSize()
    {
        return new Vector2(minimised ? 290 : 480, 342);
    }

    /// <summary>
    /// Draws a row of toggle buttons and, 20 pixels below it, the text last built by LateUpdate.
    /// </summary>
    public void Render(Rect drawRect)
    {
        // Created on first use inside a GUI call, because GUI.skin is only usable during GUI code.
        richTextStyle ??= new GUIStyle(GUI.skin.label) {richText = true};
        
        // yOffset holds the x position for the next button, starting at the rect's left edge.
        var yOffset = drawRect.x;

        
        // Only one of the two subscription buttons is drawn, chosen by isSubscribed, and a click
        // flips the flag at once.
        if (isSubscribed && GUI.Button(new Rect(yOffset, drawRect.y, 100, 20), "Unsubscribe"))
        {
            Unsubcribe();
        }

        if (!isSubscribed && GUI.Button(new Rect(yOffset, drawRect.y, 80, 20), "Subscribe"))
        {
            Subscribe();
        }
        
        // Advances past whichever subscription button matches the current state: 100 wide for
        // Unsubscribe, 80 for Subscribe.
        yOffset += isSubscribed ? 100 : 80;
        
        
        
        
        
        
        // Minimise and Maximise share the same slot; only the one matching minimised is drawn.
        if (minimised && GUI.Button(new Rect(yOffset, drawRect.y, 80, 20), "Maximise"))
        {
            minimised = false;
        }
        
        if (!minimised && GUI.Button(new Rect(yOffset, drawRect.y, 80, 20), "Minimise"))
        {
            minimised = true;
        }
        
        // The label fills the rest of the rect under the 20-pixel button row, using the rich-text
        // style.
        GUI.Label(new Rect(drawRect.x, drawRect.y + 20, drawRect.width, drawRect.height - 20), guiText, richTextStyle);
    }
}
