/*
 * Plain data holder for the operating system name, current resolution height and width, and Dpi.
 */
namespace Studio2.Scripts.Managers;

public class SystemInfo {
    public string OperatingSystem { set; get; }
    public int CurrentResolutionHeight { set; get; }
    public int CurrentResolutionWidth { set; get; }
    public float Dpi { set; get; }
}
