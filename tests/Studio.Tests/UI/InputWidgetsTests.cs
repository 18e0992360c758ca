/*
 * Tests numeric input widgets directly in a Unity scene: a height field in centimetres or feet and
 * inches, a slider field, and a three-axis vector field. Type clicks a field, types the text with
 * a trailing newline and runs two frames so that the end-edit handlers commit the value. The
 * height test installs fresh player prefs, where the measurement unit setting lives, and clears
 * them in finally.
 */
using System;
using System.Collections.Generic;
using Assets.Studio2.Scripts.UIComponents.Elements;
using Studio.Tests.Support;
using Studio2.Scripts.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static Studio2.Scripts.Utilities.UiUtilities;

namespace Studio.Tests.UI
{
    public class InputWidgetsTests : UnityScene
    {
        /// <summary>
        /// The newline ends the edit, and the two frames let the click and the commit be processed.
        /// </summary>
        static void Type(TMP_InputField field, string text)
        {
            Click(field);
            Input.TypeText(text + "\n");
            PlayerLoop.RunFrames(2);
        }

        [Fact]
        public void Height_field_commits_typed_centimetres_clamped_and_shows_them_in_feet_and_inches_for_imperial()
        {
            StudioRuntimeUnity.playerPrefs = new StudioPlayerPrefs();
            try
            {
                Create<EventSystem>();
                var height = Create<MeasurementInputField>();
                var fields = height.GetComponentsInChildren<TMP_InputField>();
                // Wires every subfield's end edit to ApplyInputFieldValue, so that typing into any
                // of them commits.
                foreach (var f in fields) f.onEndEdit.AddListener(_ => height.ApplyInputFieldValue());
                // The range is 1 to 2.2 metres with the maximum enforced, so typing 250 cm commits
                // 2.2 and the field is rewritten to 220.
                height.SetMinMaxMeters(1f, 2.2f, enforceMax: true);
                height.SetErrorConditions(errorOnEmpty: true, errorOnIncomplete: true);
                var committed = new List<float>();
                height.onInputCommitted += (_, m) => committed.Add(m);

                Type(fields[0], "180");
                Type(fields[0], "250");
                // Commits are in metres: 180 cm gives 1.8.
                Assert.Equal(new[] { 1.8f, 2.2f }, committed);
                Assert.Equal("220", fields[0].text);

                StudioRuntimeUnity.playerPrefs.studioSettingsOptions.MeasurementMetric.Value = MeasurementMetrics.IMPERIAL;
                // The stored 2.2 m is re-rendered: 220 / 2.54 = 86.6 inches, which is 7 feet and
                // 2.6 inches.
                Assert.Equal(("7", "2.6"), (fields[1].text, fields[2].text));
                // Whole inches are shown, so 71.7 rounds to 72, which is exactly 6 feet.
                Assert.Equal("6' 0\"", GetCurrentSettingMeasurementString(1.82f)); // 71.7 inches
                fields[2].text = "";
                // With the inches cleared, the feet-only input is incomplete, and the error
                // conditions set above flag it.
                Assert.True(height.IsIncomplete && height.HasError);
                Type(fields[1], "6");
                // Feet typed while the inches are still empty commit nothing, so the count stays
                // at 2.
                Assert.Equal(2, committed.Count);
            }
            finally { StudioRuntimeUnity.playerPrefs = null; }
        }

        [Fact]
        public void Slider_field_commits_a_typed_number_and_refuses_text()
        {
            Create<EventSystem>();
            var slider = Create<SliderInputField>();
            var field = slider.GetComponentInChildren<TMP_InputField>();
            float committed = 0;
            slider.onInputCommitted += (_, v) => committed = v;
            // Only the minimum is enforced, so -5 is clamped to 0 and shown as "0".
            slider.SetMinMaxValues(0, 100, enforceMin: true);

            field.text = "-5";
            slider.ApplyInputFieldValue();
            Assert.Equal((0f, "0"), (committed, slider.CurrentValueText));
            field.text = "abc";
            // Non-numeric text throws instead of committing.
            Assert.Throws<InvalidOperationException>(slider.ApplyInputFieldValue);
        }

        [Fact]
        public void Vector_field_sets_all_three_values_when_uniform_and_ignores_a_locked_axis()
        {
            // The X, Y and Z input fields are built by hand and injected into the private
            // dictionary, then read back by reflection so that the test can type into them.
            var vector = Create<Vector3InputField>(v =>
            {
                var fields = new SerializedDictionary<Vector3Values, TMP_InputField>();
                foreach (var axis in new[] { Vector3Values.X, Vector3Values.Y, Vector3Values.Z })
                    fields[axis] = new GameObject(axis.ToString(), typeof(RectTransform)).AddComponent<TMP_InputField>();
                Set(v, "_inputFields", fields);
            });
            var inputs = (SerializedDictionary<Vector3Values, TMP_InputField>)typeof(Vector3InputField).GetField("_inputFields", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(vector);
            var committed = new List<System.Numerics.Vector3>();
            vector.onInputCommitted += (_, v) => committed.Add(v);
            vector.SetValue(new System.Numerics.Vector3(1, 1, 1));

            // With uniform mode on, applying X as "2" sets all three axes and commits one (2, 2,
            // 2).
            vector.ToggleUniformValues();
            inputs[Vector3Values.X].text = "2";
            vector.ApplyXValue("2");
            // Uniform mode is off again, and only X and Y stay settable, so applying Z is ignored
            // and nothing further is committed.
            vector.ToggleUniformValues();
            vector.SetAvailableVector3Values(Vector3Values.X | Vector3Values.Y);
            inputs[Vector3Values.Z].text = "5";
            vector.ApplyZValue("5");

            Assert.Equal(new[] { new System.Numerics.Vector3(2) }, committed);
            Assert.Equal(("2", false), (vector.ZValueText, vector.CanSetValueZ));
            // These fields were created outside Create, so the test destroys them itself.
            foreach (var f in inputs.Values) UnityEngine.Object.DestroyImmediate(f.gameObject);
        }
    }
}
