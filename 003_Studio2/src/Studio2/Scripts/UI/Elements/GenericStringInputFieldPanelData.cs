/*
 * Immutable bundle of everything a generic string-input popup needs, passed to SetDataAndOpen on
 * the input panel. Only the title and the confirm callback are required; everything else has a
 * default. The default ErrorCode UNKNOWN is the code reported when the callback fails without an
 * error code of its own.
 */
using System;
using Studio2.Scripts.UI.MessageBox;

namespace Studio2.Scripts.UI.Elements
{
    public class GenericStringInputFieldPanelData
    {
        public string Title { get; }
        public string? Description { get; }
        public string? InputFieldText { get; }
        public string? InputPlaceholderText { get; }
        public string ConfirmButtonText { get; }
        public ErrorCode ErrorCode { get; }
        public Action<string> ConfirmAction { get; }
        
        public GenericStringInputFieldPanelData(
            string title,
            Action<string> confirmAction,
            string? description = null,
            string? initialValue = null,
            string placeholderText = "Enter value...",
            string confirmButtonText = "Confirm",
            ErrorCode errorCode = ErrorCode.UNKNOWN)
        {
            Title = title;
            ConfirmAction = confirmAction;
            Description = description;
            // The initial value becomes the text the input field starts with, and it may be null.
            InputFieldText = initialValue;
            InputPlaceholderText = placeholderText;
            ConfirmButtonText = confirmButtonText;
            ErrorCode = errorCode;
        }
    }
}
