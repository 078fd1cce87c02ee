// Stand-in for the DevExpress WPF editor DevExpress.Xpf.Editors.TextEdit: a text box that can keep
// the focus until its text matches a regular-expression mask.
using System;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using DevExpress.Xpf.Editors.Validation;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/editors", "DevExpress.Xpf.Editors")]

namespace DevExpress.Xpf.Editors
{
    public enum MaskType
    {
        None,
        RegEx
    }

    public class EditValueChangedEventArgs : EventArgs
    {
    }

    public delegate void EditValueChangedEventHandler(object sender, EditValueChangedEventArgs e);

    public class TextEdit : TextBox
    {
        public string Mask { get; set; }

        public MaskType MaskType { get; set; }

        public InvalidValueBehavior InvalidValueBehavior { get; set; }

        public event EditValueChangedEventHandler EditValueChanged;

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            // In this stub the event arguments carry no values, unlike DevExpress, whose
            // EditValueChangedEventArgs give the old and the new value.
            EditValueChanged?.Invoke(this, new EditValueChangedEventArgs());
        }

        protected override void OnPreviewLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnPreviewLostKeyboardFocus(e);
            if (MaskType == MaskType.RegEx && InvalidValueBehavior == InvalidValueBehavior.WaitForValidValue
                && !Regex.IsMatch(Text ?? string.Empty, "^(?:" + Mask + ")$"))
                e.Handled = true;
        }
    }
}

namespace DevExpress.Xpf.Editors.Validation
{
    public enum InvalidValueBehavior
    {
        AllowLeaveEditor,
        WaitForValidValue
    }
}
