/*
 * Exposes the graph's vertical range as text for a bound UI. Min and max height are formatted with
 * two decimals, and typed strings are parsed back into new height values. A change to either
 * height in the shared graph settings is re-raised as this property's onValueChanged. Bound views
 * therefore refresh whether the edit came from here or from elsewhere.
 */
using System;
using System.Globalization;
using Assets.Studio2.Scripts.Managers;
using Studio2.Scripts.Models.Sources.Graph.GraphSettings;
using Entities.Abstractions.Helper;
using Serilog;
using UnityEngine;
using ILogger = Serilog.ILogger;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Studio2.Scripts.Views.GraphView.UI
{
    public class GraphSettingsProperty : MonoBehaviour, ISerializedProperty
    {
        public event EventHandler onValueChanged;

        CultureInfo cultureInfo = new CultureInfo("en-US");

        ILogger _logger;

        IGraphSettings graphSettings => StudioUIManager.config.graphSettings;

        void Awake()
        {
            // The height subscriptions made here are removed in OnDestroy.
            _logger = Logger.GetLogger<GraphSettingsProperty>().WithUnityContext(this);
            graphSettings.minHeight.onValueChanged += GraphSettingsValueChanged;
            graphSettings.maxHeight.onValueChanged += GraphSettingsValueChanged;
        }

        void OnDestroy()
        {
            graphSettings.minHeight.onValueChanged -= GraphSettingsValueChanged;
            graphSettings.maxHeight.onValueChanged -= GraphSettingsValueChanged;
        }

        void GraphSettingsValueChanged(object sender, float e)
        {
            // Forwards the float change as a parameterless notification; listeners read the new
            // value back through MaxYString or MinYString.
            onValueChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// The invariant culture with "0.00" renders 1234.5 as "1234.50", matching the invariant
        /// parsing in the setters.
        /// </summary>
        public string MaxYString =>
            graphSettings.maxHeight.Value.ToString("0.00", CultureInfo.InvariantCulture);

        public string MinYString =>
            graphSettings.minHeight.Value.ToString("0.00", CultureInfo.InvariantCulture);

        public void SetMaxY(string val)
        {
            // Accepts invariant-format input such as "1,234.5" or "1e3". Only the max is replaced,
            // and the current min is passed through. Text that fails to parse is logged and leaves
            // the settings unchanged.
            if (float.TryParse(val, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var result))
            {
                graphSettings.SetHeightValues(graphSettings.minHeight, result);
            }
            else
            {
                _logger.Error("Couldn't parse " + val + " as float for MaxY", transform);
            }
        }

        public void SetMinY(string val)
        {
            // Mirror of SetMaxY: only the min is replaced, and the current max is passed through.
            if (float.TryParse(val, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var result))
            {
                graphSettings.SetHeightValues(result, graphSettings.maxHeight);
            }
            else
            {
                _logger.Error("Couldn't parse " + val + " as float for MinY", transform);
            }
        }

        GameObject ISerializedProperty.gameObject => gameObject;
    }
}
