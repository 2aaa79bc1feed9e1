/*
 * Shows a message with one button. Cancel exits with code 1 and the message as the reason.
 * Continue puts the given next control into the window.
 */
using System.Windows;
using System.Windows.Controls;
using SetupHelper.Service.Shutdown;

namespace SetupHelper.Views
{
    public partial class Warning : UserControl
    {
        private readonly string _message;
        private readonly NextStepType _nextStep;
        private readonly UserControl _nextControl;

        public Warning(string message, NextStepType nextStep, UserControl nextControl = null)
        {
            InitializeComponent();
            _message = message;
            _nextStep = nextStep;
            _nextControl = nextControl;
            MessageText.Text = message;
            // The button text follows the next step, so it matches what the click does.
            NextButton.Content = nextStep == NextStepType.Cancel ? "Cancel" : "Continue";
        }

        private void OnNextClick(object sender, RoutedEventArgs e)
        {
            if (_nextStep == NextStepType.Cancel)
            {
                ShutdownWithReasonService.ShutdownWithReason(1, _message);
                return;
            }

            // With Continue but no next control given, the window content becomes null.
            Window.GetWindow(this).Content = _nextControl;
        }
    }
}
