using System.Windows;

namespace BrowserManagerGUI
{
    /// <summary>
    /// Shows the description of the AbstractChange set as DataContext. Only the undo button
    /// closes it with DialogResult true; Close (IsCancel) and any other way give false.
    /// </summary>
    public partial class ChangeDetailWindow : AeroWindow
    {
        /// <summary>
        /// The undo button is offered only when showDeclineButton is true.
        /// </summary>
        public ChangeDetailWindow(bool showDeclineButton)
        {
            InitializeComponent();
            DeclineButton.Visibility = showDeclineButton ? Visibility.Visible : Visibility.Collapsed;
        }

        public bool DeclaineChanges { get; private set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Description is built afresh on each read, so its inlines have no parent yet.
            DescriptionTextBlock.Inlines.AddRange(((AbstractChange)DataContext).Description);
        }

        private void DeclineButton_Click(object sender, RoutedEventArgs e)
        {
            DeclaineChanges = true;
            DialogResult = true;
        }
    }
}
