/*
 * Starts graphs at 0 to 10 in time and -2 to 2 in height.
 */
namespace Studio2.Scripts.Models.Sources.Graph.GraphSettings
{
    public class DefaultGraphSettings : BaseGraphSettings
    {
        public DefaultGraphSettings()
        {
            minTime.Value = 0;
            maxTime.Value = 10;
            minHeight.Value = -2;
            maxHeight.Value = 2;
        }
    }
}
