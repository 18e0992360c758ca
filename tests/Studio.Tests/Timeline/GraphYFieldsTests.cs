/*
 * Types into two input fields wired to the graph settings' min and max Y, then checks the height
 * range and the text the fields show back. Each field's text is refreshed from MinYString and
 * MaxYString whenever the settings raise onValueChanged.
 */
using System.Threading.Tasks;
using Studio2.Scripts.Views.GraphView.UI;
using TMPro;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Timeline
{
    public class GraphYFieldsTests : TimelineTestBase
    {
        [Fact]
        public async Task Typing_the_graph_s_min_and_max_Y_sets_its_height_range_and_a_non_number_leaves_it()
        {
            await OpenScene();
            // The German culture uses a comma for decimals, so parsing "3.5" and showing "3.50"
            // confirm the fields do not follow the current culture.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE"); // the fields show "3.50" in any locale
            var settings = StudioUIManager.config.graphSettings; // -2..2
            var fields = View.Create<GraphSettingsProperty>();
            TMP_InputField min = View.Create<TMP_InputField>(), max = View.Create<TMP_InputField>();
            min.onEndEdit.AddListener(fields.SetMinY);
            max.onEndEdit.AddListener(fields.SetMaxY);
            fields.onValueChanged += (_, _) => (min.text, max.text) = (fields.MinYString, fields.MaxYString); // the fields show the range
            async Task Type(TMP_InputField field, string text)
            {
                Scene.Click(field);
                Input.TypeText(new string('\b', field.text.Length) + text + "\n"); // erase what it shows, type, Enter
                await Task.Delay(20);
                PlayerLoop.RunFrames(2);
            }

            await Type(min, "-5");
            await Type(max, "3.5");
            Assert.Equal((-5f, 3.5f), (settings.minHeight.Value, settings.maxHeight.Value));
            // The range is shown with two decimals.
            Assert.Equal(("-5.00", "3.50"), (min.text, max.text));
            // "x" is not a number, so the max stays 3.5.
            await Type(max, "x");
            Assert.Equal(3.5f, settings.maxHeight.Value);
        }
    }
}
