/*
 * Shows one of two forms as its content, chosen once by IsEditing at construction: the edit form
 * when editing and the view form otherwise. Both form setters store the form and then recompute
 * the content, so the forms may be assigned in either order.
 */
using System.Windows.Controls;

namespace TELTATRA.PresentationCore.Controls
{
    /// <summary>
    /// Shows the current item of a workspace: its edit form while editing, its view form otherwise.
    /// </summary>
    public class EditorForm : ContentControl
    {
        private NavigationControlBase _editForm;
        private NavigationControlBase _viewForm;

        public EditorForm(bool isEditing)
        {
            IsEditing = isEditing;
        }

        public bool IsEditing { get; }

        public NavigationControlBase EditForm
        {
            get => _editForm;
            set
            {
                _editForm = value;
                ShowForm();
            }
        }

        public NavigationControlBase ViewForm
        {
            get => _viewForm;
            set
            {
                _viewForm = value;
                ShowForm();
            }
        }

        /// <summary>
        /// Called by both setters because IsEditing never changes after construction. Setting the
        /// unused form only stores it; for example, with IsEditing false, assigning EditForm leaves
        /// the content on ViewForm, which is still null if it has not been set.
        /// </summary>
        private void ShowForm()
        {
            Content = IsEditing ? EditForm : ViewForm;
        }
    }
}
