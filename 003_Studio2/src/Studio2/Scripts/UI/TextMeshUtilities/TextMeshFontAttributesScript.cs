/*
 * Switches an assigned TextMeshPro label between bold and normal style. Awake logs a warning when
 * the label reference is missing.
 */
using TMPro;
using UnityEngine;
using Entities.Abstractions.Helper;
using Assets.Studio2.Scripts.Managers;
using Serilog;
using ILogger = Serilog.ILogger;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Studio2.Scripts.UI.TextMeshUtilities
{
    public class TextMeshFontAttributesScript : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI textMesh;

        private ILogger _logger;

        private void Awake()
        {
            _logger = Logger.GetLogger<TextMeshFontAttributesScript>().WithUnityContext(this);

            if (textMesh == null)
            {
                _logger.Warning("TextMesh reference is null in TextMeshFontAttributesScript");
            }
        }

        public void SetBold(bool boldState)
        {
            // Assigns the whole style, so other styles such as italic are cleared too.
            textMesh.fontStyle = boldState ? FontStyles.Bold : FontStyles.Normal;
        }
    }
}
