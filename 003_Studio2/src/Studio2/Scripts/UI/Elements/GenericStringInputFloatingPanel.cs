/*
 * Popup that asks for a single string, validates it and passes it to a confirm callback.
 * SetDataAndOpen copies a data object into the panel's properties and opens the panel.
 * OnInputFieldValueChanged keeps InputFieldText in step with the field and raises a change
 * notification, so CanConfirm and ErrorMessageText can be read again. InvokeConfirmAction runs the
 * callback, sends any exception to the error popup and always closes the panel.
 */
using System;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.Exceptions;
using Studio2.Scripts.UI.MessageBox;

namespace Studio2.Scripts.UI.Elements
{
    public class GenericStringInputFloatingPanel : PopupFloatingPanelSerializedProperty
    {
        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.GENERIC_STRING_INPUT_POPUP;

        public string? GetErrorMessage()
        {
            // Null, empty or whitespace-only text is the only rejected case; for example, "  "
            // fails and "a" passes.
            if (string.IsNullOrWhiteSpace(InputFieldText))
            {
                return "Field cannot be empty";
            }

            return null;
        }

        private ErrorCode _errorCode; // Used to specify what error code should be used if the confirm action fails but does not throw an ErrorCodeException
        private Action<string> _confirmAction = null!;
        
        public string TitleText { get; private set; } = null!;

        public string? DescriptionText { get; private set; }

        public string ConfirmButtonText { get; private set; } = null!;

        public string? InputFieldText { get; private set; }

        public string? InputFieldPlaceholderText { get; private set; }

        /// <summary>
        /// Recomputed on every read, so it always reflects the latest InputFieldText.
        /// </summary>
        public string? ErrorMessageText => GetErrorMessage();

        public bool CanConfirm => string.IsNullOrWhiteSpace(ErrorMessageText);

        public bool HasDescription => !string.IsNullOrWhiteSpace(DescriptionText);
        
        public void SetDataAndOpen(GenericStringInputFieldPanelData data)
        {
            // The title, button text and callback must be non-null. The description, initial text
            // and placeholder may be null.
            TitleText = data.Title ?? throw new ArgumentNullException(nameof(data.Title));
            DescriptionText = data.Description;
            InputFieldText = data.InputFieldText;
            InputFieldPlaceholderText = data.InputPlaceholderText;
            ConfirmButtonText =
                data.ConfirmButtonText ?? throw new ArgumentNullException(nameof(data.ConfirmButtonText));
            _errorCode = data.ErrorCode;
            _confirmAction = data.ConfirmAction ?? throw new ArgumentNullException(nameof(data.ConfirmAction));
    
            OpenFloatingPanel();
        }
    
        public void OnInputFieldValueChanged(string value)
        {
            InputFieldText = value;
            RaiseOnValueChanged();
        }

        public void InvokeConfirmAction()
        {
            try
            {
                // The current text is passed as it stands, including null.
                _confirmAction(InputFieldText);
            }
            catch (ErrorCodeException e)
            {
                // An ErrorCodeException is reported with its own code. Any other exception falls
                // back to the code taken from the data object.
                ErrorPopupPanel.ShowMessage(e, transform);
            }
            catch (Exception e)
            {
                ErrorPopupPanel.ShowMessage(_errorCode, e, transform);
            }
            finally
            {
                // Runs on success and on failure alike, so the panel closes after every confirm
                // attempt.
                CloseFloatingPanel();
            }
        }
    }
}
